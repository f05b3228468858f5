# make test: builds everything and runs the tests; make run [ARGS="importId relationId"]: starts the Manager.
STUBS = $(CURDIR)/stubs
KEYS = $(STUBS)/keys
STAND_IN = LD_PRELOAD=$(STUBS)/libkernel32.so LD_LIBRARY_PATH=$(STUBS)
MANAGER = src/SuperMap.RealEstate.SecurityDevice.Manager/bin/Debug/net48/SuperMap.RealEstate.SecurityDevice.Manager.exe

test: stubs
	$(STAND_IN) xvfb-run -a dotnet test tests

run: stubs
	dotnet build src/SuperMap.RealEstate.SecurityDevice.Manager
	mkdir -p $(KEYS)
	ls $(KEYS)/*.key > /dev/null 2>&1 || touch $(KEYS)/1.key
	$(STAND_IN) USBKEY2000_DIR=$(KEYS) mono $(MANAGER) $(ARGS)

stubs:
	$(MAKE) -C stubs

.PHONY: test run stubs
