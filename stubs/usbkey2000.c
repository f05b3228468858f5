/*
 * Stand-in for the UsbKey2000 USB key and for the Windows calls that reach it
 * (kernel32.dll, SetupApi.dll, HID.dll), so that x64/UsbKey2000.cs runs
 * unchanged under Mono. It is not the device: each file *.key in the folder
 * named by USBKEY2000_DIR is one key plugged in, in name order. A key file
 * holds the key's 2048 bytes: 0-2031 data, 2032-2039 the read password,
 * 2040-2047 the write password; an empty or short file is a new key.
 * Built as libkernel32.so, with libHID.dll.so and libSetupApi.dll.so as links
 * to it, and preloaded (LD_PRELOAD), so that one copy holds the state.
 */
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define KEY_SIZE 2048
#define READ_PASSWORD 2032
#define WRITE_PASSWORD 2040
#define REPORT_LENGTH 25
#define KEY_VERSION 1
#define ERROR_NO_MORE_ITEMS 259
#define MAX_KEYS 64
#define PATH_LENGTH 255

static int last_error;
static unsigned char answer[REPORT_LENGTH];

/* kernel32 */

int lstrlenA(const char *s) { return (int)strlen(s); }

void RtlMoveMemory(void *dest, const void *src, int length) { memmove(dest, src, length); }

int GetLastError(void) { return last_error; }

int CreateFileA(const char *name, unsigned access, unsigned share, unsigned security,
                unsigned disposition, unsigned flags, unsigned template_file)
{
    return open(name, O_RDWR);
}

int CloseHandle(int handle) { return close(handle) == 0; }

/* A named semaphore of count one: a lock file per name, taken with flock. */
int CreateSemaphoreA(int attributes, int initial, int maximum, const char *name)
{
    char path[PATH_LENGTH];
    snprintf(path, sizeof path, "/tmp/usbkey2000-%s.lock", name);
    return open(path, O_RDWR | O_CREAT, 0666);
}

int WaitForSingleObject(int handle, unsigned milliseconds) { return flock(handle, LOCK_EX) == 0 ? 0 : -1; }

int ReleaseSemaphore(int handle, int count, int previous) { return flock(handle, LOCK_UN) == 0; }

/* SetupApi: a device information set, as on Windows a pointer to memory, is the
 * list of the keys plugged in (the *.key files) when the set is made. */

struct key_set {
    int count;
    char keys[MAX_KEYS][PATH_LENGTH];
};

static int compare_paths(const void *a, const void *b) { return strcmp(a, b); }

intptr_t SetupDiGetClassDevsA(void *guid, const char *enumerator, void *parent, int flags)
{
    const char *folder = getenv("USBKEY2000_DIR");
    DIR *dir = folder ? opendir(folder) : NULL;
    struct dirent *entry;
    struct key_set *set;
    if (!dir)
        return -1;
    set = calloc(1, sizeof *set);
    while ((entry = readdir(dir)) && set->count < MAX_KEYS) {
        size_t length = strlen(entry->d_name);
        if (length > 4 && strcmp(entry->d_name + length - 4, ".key") == 0)
            snprintf(set->keys[set->count++], PATH_LENGTH, "%s/%s", folder, entry->d_name);
    }
    closedir(dir);
    qsort(set->keys, set->count, PATH_LENGTH, compare_paths);
    return (intptr_t)set;
}

/* The interface data is 32 bytes; the key's index is kept at offset 24. */
int SetupDiEnumDeviceInterfaces(struct key_set *set, void *info, void *guid, int index, unsigned char *data)
{
    if (index >= set->count) {
        last_error = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    last_error = 0;
    memcpy(data + 24, &index, sizeof index);
    return 1;
}

/* The detail's DevicePath is 255 bytes at offset 4. */
int SetupDiGetDeviceInterfaceDetailA(struct key_set *set, unsigned char *data, unsigned char *detail,
                                     int size, int *required, void *info)
{
    int index;
    memcpy(&index, data + 24, sizeof index);
    memset(detail + 4, 0, PATH_LENGTH);
    strncpy((char *)detail + 4, set->keys[index], PATH_LENGTH - 1);
    return 1;
}

int SetupDiDestroyDeviceInfoList(struct key_set *set)
{
    free(set);
    return 1;
}

/* HID */

int HidD_GetHidGuid(void *guid)
{
    memset(guid, 0, 16);
    return 0;
}

int HidD_GetAttributes(int device, unsigned char *attributes)
{
    unsigned short id = 0x3689;
    memcpy(attributes + 4, &id, sizeof id);
    memcpy(attributes + 6, &id, sizeof id);
    return 1;
}

/* The preparsed data, as on Windows a pointer to memory, holds the feature report's length. */
int HidD_GetPreparsedData(int device, short **preparsed)
{
    *preparsed = malloc(sizeof **preparsed);
    **preparsed = REPORT_LENGTH;
    return 1;
}

int HidD_FreePreparsedData(short *preparsed)
{
    free(preparsed);
    return 1;
}

int HidP_GetCaps(short *preparsed, unsigned char *caps)
{
    memcpy(caps + 8, preparsed, sizeof *preparsed);
    return 0x00110000;
}

/* Byte 1 is the command; the answer waits for HidD_GetFeature, status first. */
int HidD_SetFeature(int device, unsigned char *report, int length)
{
    unsigned char key[KEY_SIZE];
    int address = (report[2] / 2) << 8 | report[3], count = report[4];
    if (pread(device, key, KEY_SIZE, 0) != KEY_SIZE) {
        memset(key, 0, READ_PASSWORD);
        memset(key + READ_PASSWORD, 0xFF, KEY_SIZE - READ_PASSWORD);
    }
    memset(answer, 0, REPORT_LENGTH);
    if (report[1] == 1) {
        answer[0] = KEY_VERSION;
    } else if (report[1] == 0x10 || report[1] == 0x11) {
        int password = report[1] == 0x10 ? READ_PASSWORD : WRITE_PASSWORD;
        if (address + count > KEY_SIZE || count > 16
            || memcmp(report + 5, key + password, 8) != 0)
            answer[0] = 1;
        else if (report[1] == 0x10)
            memcpy(answer + 1, key + address, count);
        else {
            memcpy(key + address, report + 13, count);
            if (pwrite(device, key, KEY_SIZE, 0) != KEY_SIZE)
                answer[0] = 1;
        }
    } else {
        return 0;
    }
    return 1;
}

int HidD_GetFeature(int device, unsigned char *report, int length)
{
    memcpy(report, answer, length < REPORT_LENGTH ? length : REPORT_LENGTH);
    return 1;
}
