/*
 * Drives a USB hardware key that Windows sees as a HID device. It finds keys by enumerating HID
 * interfaces through SetupAPI and matching vendor and product IDs, opens one by device path, and
 * exchanges fixed-layout feature reports with it. Through these it reads and writes a 32-bit
 * value, reads the key ID and version, reads and writes password-protected memory, and runs or
 * sets the key's 8-byte block calculation. Each public method takes a named system semaphore, runs
 * private operations that each open, use and close the device handle, then releases and closes the
 * semaphore. A software block cipher with hex-string helpers encrypts and decrypts strings without
 * the device.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;



namespace SuperMap.RealEstate.SecurityDevice.UsbKey.x64
{
    /// <summary>
    /// Each private device operation opens its own handle through OpenMyDevice and closes it before
    /// returning, so no handle or other state is kept between calls. Results are 0 for success and
    /// negative codes for failures.
    /// </summary>
    class UsbKey2000 : IUsbKey2000
    {
        #region
        /// <summary>
        /// Returns the byte length of the ANSI copy the marshaller makes of InString, excluding the
        /// terminating zero. StrEnc, EncString and YWriteString use it to size their byte buffers.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int lstrlenA(string InString);

        /// <summary>
        /// RtlMoveMemory under another name: copies ByteLen bytes from the ANSI copy of pSource
        /// into pDest. A length one past lstrlenA also copies the terminating zero.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyStringToByte(Byte[] pDest, String pSource, int ByteLen);

        /// <summary>
        /// RtlMoveMemory under another name: fills the native buffer marshalled for the
        /// StringBuilder with ByteLen bytes from pSource. The builder is read back from that buffer
        /// when the call returns.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyByteToString(StringBuilder pDest, Byte[] pSource, int ByteLen);


        #endregion

        #region
        /// <summary>
        /// Vendor and product IDs a HID device must report before isfindmydevice counts it as a
        /// key.
        /// </summary>
        const ushort VID = 0x3689;
        const ushort PID = 0x3689;
        const short DIGCF_PRESENT = 0x0002;
        const short DIGCF_DEVICEINTERFACE = 0x0010;
        const short INVALID_HANDLE_VALUE = -1;
        const short ERROR_NO_MORE_ITEMS = 259;
        const uint GENERIC_READ = 0x80000000;
        const Int32 GENERIC_WRITE = 0x40000000;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint OPEN_EXISTING = 3;
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        /// <summary>
        /// Used as the timeout in milliseconds for every semaphore wait, so a wait lasts at most
        /// 65535 ms.
        /// </summary>
        const uint INFINITE = 65535;
        /// <summary>
        /// Highest address usable for data: 2048 - 1 - 16 = 2031. The read password sits at 2032
        /// and the write password at 2040.
        /// </summary>
        const Int16 MAX_LEN = 2048 - 1 - 16;

        #endregion

        #region API
        /// <summary>
        /// 16-byte GUID laid out as raw byte arrays. HidD_GetHidGuid fills it and it is then passed
        /// on to SetupAPI; its fields are never read individually.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GUID
        {

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] Data1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Data2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Data3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Data4;
        }

        /// <summary>
        /// Filled by HidD_GetAttributes; only VendorID and ProductID are compared.
        /// </summary>
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        /// <summary>
        /// Filled by HidP_GetCaps. Only FeatureReportByteLength is used, as the length passed for
        /// every feature report.
        /// </summary>
        public struct HIDP_CAPS
        {
            public Int16 Usage;
            public Int16 UsagePage;
            public Int16 InputReportByteLength;
            public Int16 OutputReportByteLength;
            public Int16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Int16[] Reserved;
            public Int16 NumberLinkCollectionNodes;
            public Int16 NumberInputButtonCaps;
            public Int16 NumberInputValueCaps;
            public Int16 NumberInputDataIndices;
            public Int16 NumberOutputButtonCaps;
            public Int16 NumberOutputValueCaps;
            public Int16 NumberOutputDataIndices;
            public Int16 NumberFeatureButtonCaps;
            public Int16 NumberFeatureValueCaps;
            public Int16 NumberFeatureDataIndices;
        }

        /// <summary>
        /// Detail record filled by SetupDiGetDeviceInterfaceDetailA: cbSize followed by a fixed
        /// 255-byte buffer that receives the zero-terminated ANSI device path.
        /// </summary>
        public struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public Int32 cbSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public Byte[] DevicePath;
        }

        /// <summary>
        /// With the Int64 cbSize, Marshal.SizeOf gives 8 + 16 + 4 + 4 = 32 bytes, the size of this
        /// record on 64-bit Windows, which SetupDiEnumDeviceInterfaces checks.
        /// </summary>
        public struct SP_INTERFACE_DEVICE_DATA
        {
            public Int64 cbSize;
            public GUID InterfaceClassGuid;
            public Int32 Flags;
            public Int32 Reserved;
        }


        /// <summary>
        /// Device handles are passed as Int32 values throughout, as CreateFile below returns them.
        /// </summary>
        [DllImport("HID.dll")]
        static extern bool HidD_GetAttributes(Int32 HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("HID.dll")]
        static extern int HidD_GetHidGuid(ref GUID HidGuid);

        [DllImport("HID.dll")]
        static extern bool HidD_GetPreparsedData(Int32 HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("HID.dll")]
        static extern int HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        [DllImport("HID.dll")]
        static extern bool HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("HID.dll")]
        static extern bool HidD_SetFeature(Int32 HidDeviceObject, Byte[] ReportBuffer, Int32 ReportBufferLength);

        [DllImport("HID.dll")]
        static extern bool HidD_GetFeature(Int32 HidDeviceObject, Byte[] ReportBuffer, Int32 ReportBufferLength);

        /// <summary>
        /// Called with DIGCF_PRESENT + DIGCF_DEVICEINTERFACE so that only attached devices exposing
        /// the HID interface are listed.
        /// </summary>
        [DllImport("SetupApi.dll")]
        static extern IntPtr SetupDiGetClassDevsA(ref GUID ClassGuid, Int32 Enumerator, Int32 hwndParent, Int32 Flags);

        [DllImport("SetupApi.dll")]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("SetupApi.dll")]
        static extern bool SetupDiGetDeviceInterfaceDetailA(IntPtr DeviceInfoSet, ref SP_INTERFACE_DEVICE_DATA DeviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA DeviceInterfaceDetailData, Int32 DeviceInterfaceDetailDataSize, ref Int32 RequiredSize, Int32 DeviceInfoData);

        [DllImport("SetupApi.dll")]
        static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, Int32 DeviceInfoData, ref GUID InterfaceClassGuid, Int32 MemberIndex, ref SP_INTERFACE_DEVICE_DATA DeviceInterfaceData);

        /// <summary>
        /// CreateFileA returns the handle as an int; -1 (INVALID_HANDLE_VALUE) means the open
        /// failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileA")]
        static extern int CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, uint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("kernel32.dll")]
        static extern int CloseHandle(int hObject);

        [DllImport("kernel32.dll")]
        static extern int GetLastError();

        /// <summary>
        /// Creates a named semaphore with initial and maximum count 1. If the name already exists,
        /// the existing object is opened instead, so every user of the same name, in any process,
        /// shares one lock.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateSemaphoreA")]
        static extern int CreateSemaphore(
          int lpSemaphoreAttributes,
          int lInitialCount,
          int lMaximumCount,
          string lpName
          );

        [DllImport("kernel32.dll")]
        static extern int WaitForSingleObject(int hHandle, UInt32 dwMilliseconds);

        [DllImport("kernel32.dll")]
        static extern int ReleaseSemaphore(int hSemaphore, int lReleaseCount, int lpPreviousCount);

        #endregion

        #region 字符串转换

        /// <summary>
        /// Decodes the buffer with the system default ANSI code page and trims trailing NUL
        /// characters; both entries of the trim array are NUL.
        /// </summary>
        static String ByteConvertString(Byte[] buffer)
        {

            char[] ToBeTrimmed = new char[2];
            ToBeTrimmed[0] = (char)0;
            System.Text.Encoding enc = System.Text.Encoding.Default;
            return enc.GetString(buffer).TrimEnd(ToBeTrimmed);
        }

        #endregion

        #region 进行进制转换

        /// <summary>
        /// Parses hex digits from the last character backwards, weighting each by the next power of
        /// 16. For example, "1f" becomes "1F" and gives 15*1 + 1*16 = 31. A character that is not a
        /// hex digit counts as 0 rather than failing.
        /// </summary>
        UInt32 HexToInt(string s)
        {
            string[] Hex = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
            s = s.ToUpper();
            Int32 old = 1;
            Int32 result = 0;
            for (Int32 i = s.Length; i > 0; i--)
            {
                string temp = s.Substring(i - 1, 1);
                Int32 index = 0;
                for (Int32 j = 0; j < 16; j++)
                {
                    if (temp == Hex[j])
                    {
                        index = j;
                    }
                }
                result = result + index * old;
                old = old * 16;
            }
            return ((UInt32)(result));
        }

        /// <summary>
        /// Turns each pair of hex characters into one byte of a new array assigned to b, and
        /// returns InString.Length / 2. For example, "0A1B" gives {0x0A, 0x1B} and returns 2. An
        /// odd length makes the last Substring throw.
        /// </summary>
        Int32 HexStringToByteArray(string InString, ref Byte[] b)
        {
            Int32 len1 = InString.Length;
            Int32 len;
            if (len1 < 16)
            {
                len = 16;
            }
            len = len1 / 2;
            b = new Byte[len];
            Int32 index = 0;
            for (Int32 i = 0; i < len1; i = i + 2)
            {
                string TmpStr = InString.Substring(i, 2);
                b[index] = (Byte)(HexToInt(TmpStr));
                index = index + 1;

            }
            return len;
        }

        #endregion

        #region 加密算法
        /// <summary>
        /// Encrypts one 8-byte block from inb into outb with a 32-round Feistel-style cipher keyed
        /// by a hex string. Key supplies up to 16 bytes, two hex characters each, which form four
        /// little-endian 32-bit subkeys k1..k4. The block forms two little-endian halves, y and z.
        /// Each round adds delta to the running sum x, mixes z into y, then y into z. Only the
        /// first 8 bytes of inb and outb are touched.
        /// </summary>
        public void EnCode(byte[] inb, Byte[] outb, string Key)
        {

            UInt32 y, z, k1, k2, k3, k4, aa;
            UInt32[] k = new UInt32[16];
            const UInt32 delta = 0x9e3779b9;
            Int32 n, m, j;
            UInt32 x = 0;
            m = Key.Length;
            j = 0;
            for (n = 1; n <= m; n += 2)
            {
                string TmpStr = Key.Substring(n - 1, 2);
                k[j] = HexToInt(TmpStr);
                j++;
            }
            k1 = 0;
            k2 = 0;
            k3 = 0;
            k4 = 0;
            for (n = 0; n <= 3; n++)
            {
                // Bytes k[0..3] become k1 with k[0] lowest, so bytes 01 02 03 04 give k1 =
                // 0x04030201. Likewise k[4..7], k[8..11] and k[12..15] form k2, k3 and k4. Key
                // bytes not supplied stay zero.
                k1 = (k[n] << ((n) * 8)) | k1;
                k2 = (k[n + 4] << ((n) * 8)) | k2;
                k3 = k[n + 4 + 4] << (n * 8) | k3;
                k4 = k[n + 4 + 4 + 4] << (n * 8) | k4;
            }
            y = 0;
            z = 0;
            for (n = 0; n <= 3; n++)
            {
                aa = Convert.ToUInt32(inb[n]);
                y = (aa << ((n) * 8)) | y;
                aa = Convert.ToUInt32(inb[n + 4]);
                z = (aa << ((n) * 8)) | z;
            }
            for (n = 32; n > 0; n--)
            {
                x = delta + x;
                y = y + (((z << 4) + k1) ^ (z + x) ^ ((z >> 5) + k2));
                z = z + (((y << 4) + k3) ^ (y + x) ^ ((y >> 5) + k4));
            }
            // Writes y and then z back in little-endian order, the same byte order used to read
            // them.
            for (n = 0; n <= 3; n++)
            {
                outb[n] = Convert.ToByte(((y >> (n * 8)) & 0xff));
                outb[n + 4] = Convert.ToByte(((z >> (n * 8)) & 0xff));
            }

        }

        /// <summary>
        /// Reverses EnCode with the same key expansion and block layout. It runs the 32 rounds
        /// backwards, undoing z before y and subtracting delta after each round.
        /// </summary>
        public void DeCode(byte[] inb, byte[] outb, string Key)
        {

            UInt32 y, z, k1, k2, k3, k4, aa;
            UInt32[] k = new UInt32[16];
            const UInt32 delta = 0x9e3779b9;
            // Equals 32 * delta modulo 2^32: 0x9E3779B9 * 32 = 0x13C6EF3720, and keeping the low
            // 32 bits gives 0xC6EF3720. That is the sum EnCode reaches after its 32 rounds, so
            // decryption starts from it.
            const UInt32 sumout = 0xC6EF3720;
            Int32 n, m, j;
            UInt32 x = sumout;
            m = Key.Length;
            j = 0;
            for (n = 1; n <= m; n += 2)
            {
                string TmpStr = Key.Substring(n - 1, 2);
                k[j] = HexToInt(TmpStr);
                j++;
            }
            k1 = 0;
            k2 = 0;
            k3 = 0;
            k4 = 0;
            for (n = 0; n <= 3; n++)
            {
                k1 = (k[n] << ((n) * 8)) | k1;
                k2 = (k[n + 4] << ((n) * 8)) | k2;
                k3 = k[n + 4 + 4] << (n * 8) | k3;
                k4 = k[n + 4 + 4 + 4] << (n * 8) | k4;
            }
            y = 0;
            z = 0;
            for (n = 0; n <= 3; n++)
            {
                aa = Convert.ToUInt32(inb[n]);
                y = (aa << ((n) * 8)) | y;
                aa = Convert.ToUInt32(inb[n + 4]);
                z = (aa << ((n) * 8)) | z;
            }

            for (n = 32; n > 0; n--)
            {
                z = z - (((y << 4) + k3) ^ (y + x) ^ ((y >> 5) + k4));
                y = y - (((z << 4) + k1) ^ (z + x) ^ ((z >> 5) + k2));
                x = x - delta;
            }
            for (n = 0; n <= 3; n++)
            {
                outb[n] = Convert.ToByte(((y >> (n * 8)) & 0xff));
                outb[n + 4] = Convert.ToByte(((z >> (n * 8)) & 0xff));
            }
        }

        /// <summary>
        /// Encrypts a string in software and returns uppercase hex. The ANSI bytes plus a
        /// terminating zero are zero-padded to a multiple of 8, at least 8, and each 8-byte block
        /// goes through EnCode. For example, "abc" gives 3 + 1 = 4 bytes, padded to 8: one block
        /// and 16 hex characters.
        /// </summary>
        public string StrEnc(string InString, string Key)
        {

            Byte[] data, data_outen;
            Byte[] indata = new Byte[8], outdata = new Byte[8];
            Int32 i, bytelen;
            Int32 StrLen = lstrlenA(InString) + 1;
            Int32 len;
            if (StrLen < 8)
            {
                len = 8;
            }
            else
            {
                // Rounds up to the next multiple of 8; StrLen 11 gives (11 + 7) / 8 * 8 = 16.
                len = (StrLen + 7) / 8 * 8;
            }
            data = new Byte[len];
            data_outen = new Byte[len];
            // Copies StrLen bytes so the terminating zero is included; the padding bytes after it
            // stay zero.
            CopyStringToByte(data, InString, StrLen);
            data.CopyTo(data_outen, 0);
            for (i = 0; i <= len - 8; i = i + 8)
            {
                for (bytelen = 0; bytelen < 8; bytelen++)
                {
                    indata[bytelen] = data[bytelen + i];
                }
                EnCode(indata, outdata, Key);
                for (bytelen = 0; bytelen < 8; bytelen++)
                {
                    data_outen[bytelen + i] = outdata[bytelen];
                }
            }
            string outstr = "";
            for (i = 0; i <= len - 1; i++)
            {
                outstr = outstr + data_outen[i].ToString("X2");
            }
            return outstr;
        }

        /// <summary>
        /// Inverse of StrEnc. It parses the hex into InString.Length / 2 bytes and decrypts each
        /// whole 8-byte block with DeCode. A trailing partial block is copied undecrypted. The
        /// bytes then pass through the StringBuilder, whose text ends at the first zero byte;
        /// StrEnc's encrypted terminator becomes that zero after decryption.
        /// </summary>
        public string StrDec(string InString, string Key)
        {

            Byte[] indata, data;
            Byte[] tmpin = new Byte[8], outdata = new Byte[8];
            Int32 i, bytelen;
            Int32 StrLen = InString.Length;
            Int32 len;
            if (StrLen < 16)
            {

                len = 16;
            }
            len = StrLen / 2;
            indata = new Byte[len];
            data = new Byte[len];
            bytelen = 0;
            for (i = 1; i <= StrLen; i = i + 2)
            {
                string TmpStr = InString.Substring(i - 1, 2);
                indata[bytelen] = Convert.ToByte(HexToInt(TmpStr));
                bytelen++;
            }
            indata.CopyTo(data, 0);
            for (i = 0; i <= len - 8; i = i + 8)
            {
                for (bytelen = 0; bytelen < 8; bytelen++)
                {
                    tmpin[bytelen] = indata[bytelen + i];
                }
                DeCode(tmpin, outdata, Key);
                for (bytelen = 0; bytelen < 8; bytelen++)
                {
                    data[bytelen + i] = outdata[bytelen];
                }
            }

            StringBuilder OutstrTmp = new StringBuilder("", len);
            CopyByteToString(OutstrTmp, data, len);
            return OutstrTmp.ToString();

        }
        #endregion


        #region 声明的函数
        /// <summary>
        /// Walks all present HID interfaces and returns true when it reaches the matching key with
        /// zero-based index pos, leaving that key's path in OutPath. count advances once for each
        /// matching key passed before that one. OutPath holds the last path examined even when
        /// false is returned. Once the device information list exists, it is destroyed on every
        /// exit.
        /// </summary>
        Boolean isfindmydevice(Int32 pos, ref Int32 count, ref string OutPath)
        {

            IntPtr DeviceInfoSet;
            SP_INTERFACE_DEVICE_DATA MyDeviceInterfaceData = new SP_INTERFACE_DEVICE_DATA();
            Int32 LastDevice;
            GUID HidGuid = new GUID();
            SP_DEVICE_INTERFACE_DETAIL_DATA DeviceInterfaceDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
            Int32 Required;
            Int32 hd;
            HIDD_ATTRIBUTES MyAttributes = new HIDD_ATTRIBUTES();
            LastDevice = 0;
            HidD_GetHidGuid(ref HidGuid);
            DeviceInfoSet = SetupDiGetClassDevsA(ref HidGuid, 0, 0, DIGCF_PRESENT + DIGCF_DEVICEINTERFACE);
            // Returns false at once, with no list to destroy, when SetupAPI cannot build the
            // device list.
            if (DeviceInfoSet == (IntPtr)INVALID_HANDLE_VALUE)
            {
                return false;
            }
            MyDeviceInterfaceData.cbSize = Marshal.SizeOf(MyDeviceInterfaceData);
            while (SetupDiEnumDeviceInterfaces(DeviceInfoSet, 0, ref HidGuid, LastDevice, ref MyDeviceInterfaceData))
            {
                if (GetLastError() == ERROR_NO_MORE_ITEMS) break;
                // 8 is the header size SetupAPI expects in cbSize for this record in a 64-bit
                // process; the path itself lands in the fixed DevicePath buffer.
                DeviceInterfaceDetailData.cbSize = 8;
                Required = 0;
                if (!SetupDiGetDeviceInterfaceDetailA(DeviceInfoSet, ref MyDeviceInterfaceData, ref DeviceInterfaceDetailData, 300, ref Required, 0))
                {
                    SetupDiDestroyDeviceInfoList(DeviceInfoSet);
                    return false;
                }
                OutPath = ByteConvertString(DeviceInterfaceDetailData.DevicePath);
                // Opened with no read or write access, which is enough for HidD_GetAttributes. The
                // handle is closed before moving on or returning.
                hd = CreateFile(OutPath, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0);
                if (INVALID_HANDLE_VALUE != hd)
                {
                    if ((HidD_GetAttributes(hd, ref MyAttributes)))
                    {
                        if ((MyAttributes.ProductID == PID) && (MyAttributes.VendorID == VID))
                        {
                            // With count starting at 0 and pos 0, the first key found returns at
                            // once. With pos 1, the first key only bumps count to 1 and the second
                            // key returns.
                            if (pos == count)
                            {
                                SetupDiDestroyDeviceInfoList(DeviceInfoSet);
                                CloseHandle(hd);
                                return true;
                            }
                            count = count + 1;
                        }
                    }
                    CloseHandle(hd);
                }
                LastDevice = LastDevice + 1;
            }
            SetupDiDestroyDeviceInfoList(DeviceInfoSet);
            return false;
        }

        /// <summary>
        /// Reads one feature report with report ID 1 into a 512-byte scratch buffer; the length
        /// given to HID is the device's FeatureReportByteLength. It then copies the first out_len
        /// bytes, starting at index 0, into array_out. The preparsed data is freed on every path
        /// once obtained.
        /// </summary>
        Boolean GetFeature(Int32 hDevice, Byte[] array_out, Int32 out_len)
        {

            Boolean ret, ret2;
            Int32 i;
            Byte[] ary = new Byte[512];
            IntPtr pHidDevice = IntPtr.Zero;
            HIDP_CAPS myHIDP_CAPS = new HIDP_CAPS();
            if (!HidD_GetPreparsedData(hDevice, ref pHidDevice)) return false;
            // HidP_GetCaps returns a positive status on success; zero or a negative value is
            // treated as failure.
            if (HidP_GetCaps(pHidDevice, ref myHIDP_CAPS) <= 0)
            {
                HidD_FreePreparsedData(pHidDevice);
                return false;
            }
            ret2 = true;
            ary[0] = 1;
            ret = HidD_GetFeature(hDevice, ary, myHIDP_CAPS.FeatureReportByteLength);
            if (ret)
            {

                for (i = 0; i < out_len; i++) array_out[i] = ary[i];
            }
            ret2 = ret2 && ret;

            HidD_FreePreparsedData(pHidDevice);
            return ret2;
        }

        /// <summary>
        /// Sends one feature report with report ID 2 in byte 0 and array_in[1..in_len] copied to
        /// the same positions. Callers therefore build the command from index 1 and leave index 0
        /// unused. The report length is the device's FeatureReportByteLength.
        /// </summary>
        Boolean SetFeature(Int32 hDevice, Byte[] array_in, Int32 in_len)
        {

            Boolean ret, ret2;
            Int32 i;
            Byte[] ary = new Byte[512];
            IntPtr pHidDevice = IntPtr.Zero;

            HIDP_CAPS myHIDP_CAPS = new HIDP_CAPS();
            if (!HidD_GetPreparsedData(hDevice, ref pHidDevice)) return false;
            if (HidP_GetCaps(pHidDevice, ref myHIDP_CAPS) <= 0)
            {
                HidD_FreePreparsedData(pHidDevice);
                return false;
            }
            ret2 = true;
            ary[0] = 2;
            for (i = 0; i < in_len; i++) ary[i + 1] = array_in[i + 1];
            ret = HidD_SetFeature(hDevice, ary, (myHIDP_CAPS.FeatureReportByteLength));
            ret2 = ret2 && ret;
            HidD_FreePreparsedData(pHidDevice);
            return ret2;
        }

        /// <summary>
        /// Returns 0 with OutPath set when a key with zero-based index start exists, and -92
        /// otherwise.
        /// </summary>
        Int32 NT_FindPort(Int32 start, ref string OutPath)
        {
            Int32 count;
            count = 0;
            if (!isfindmydevice(start, ref count, ref OutPath))
            {
                return -92;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// For each index from start, calls isfindmydevice with count carried across the calls. It
        /// writes in_data to the key found, reads a value back, and returns 0 with that path once
        /// the value equals verf_data. It returns -92 when enumeration fails or index 256 is
        /// reached, and passes on any read or write error.
        /// </summary>
        Int32 NT_FindPort_2(Int32 start, Int32 in_data, Int32 verf_data, ref string OutPath)
        {
            Int32 count;
            count = 0;
            Int32 i;
            for (i = start; i < 256; i++)
            {
                if (!isfindmydevice(i, ref count, ref OutPath)) return -92;
                Int32 err = WriteDword(in_data, OutPath);
                if (err != 0) return err;
                Int32 out_data = 0;
                err = ReadDword(ref out_data, OutPath);
                if (err != 0) return err;
                if (out_data == verf_data)
                {
                    return 0;
                }
            }
            return -92;
        }

        /// <summary>
        /// Opens the key at Path for read and write, or the first matching key when Path is empty,
        /// storing the handle in hUsbDevice. It returns -92 when no key is found or the open fails.
        /// The caller owns the handle and must pass it to CloseHandle.
        /// </summary>
        Int32 OpenMyDevice(ref Int32 hUsbDevice, String Path)
        {
            string FilePath;
            Boolean result;
            Int32 count = 0;
            if (Path.Length < 1)
            {
                FilePath = "";
                result = isfindmydevice(0, ref count, ref FilePath);

                if (!result)
                {
                    return -92;
                }
                hUsbDevice = CreateFile(FilePath, (GENERIC_READ | GENERIC_WRITE), (FILE_SHARE_READ | FILE_SHARE_WRITE),
                             0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
                if (hUsbDevice == INVALID_HANDLE_VALUE)
                {
                    return -92;
                }
            }
            else
            {
                hUsbDevice = CreateFile(Path, (GENERIC_READ | GENERIC_WRITE), (FILE_SHARE_READ | FILE_SHARE_WRITE),
                                           0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
                if (hUsbDevice == INVALID_HANDLE_VALUE)
                {
                    return -92;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the key's 32-bit value as four bytes of one feature report, without sending a
        /// command first. Returns -92 when the device cannot be opened and -93 when the report read
        /// fails.
        /// </summary>
        Int32 NT_Read(ref Byte ele1, ref Byte ele2, ref Byte ele3, ref Byte ele4, String Path)
        {
            Byte[] outdatagram = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            if (!GetFeature(hUsbDevice, outdatagram, 5))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);
            ele1 = outdatagram[0];
            ele2 = outdatagram[1];
            ele3 = outdatagram[2];
            ele4 = outdatagram[3];
            return 0;
        }

        /// <summary>
        /// Stores four bytes: command 3 in byte 1 and the data in bytes 2..5. in_len 5 makes
        /// SetFeature copy indices 1..5.
        /// </summary>
        Int32 NT_Write(Byte ele1, Byte ele2, Byte ele3, Byte ele4, String Path)
        {

            Byte[] inDatagram = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inDatagram[1] = 3;
            inDatagram[2] = ele1;
            inDatagram[3] = ele2;
            inDatagram[4] = ele3;
            inDatagram[5] = ele4;
            if (!SetFeature(hUsbDevice, inDatagram, 5))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);
            return 0;

        }

        /// <summary>
        /// Same packet as NT_Write but with command byte 4; WriteDword_2 and the sWrite_2 methods
        /// reach the key through this path.
        /// </summary>
        Int32 NT_Write_2(Byte ele1, Byte ele2, Byte ele3, Byte ele4, String Path)
        {

            Byte[] inDatagram = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inDatagram[1] = 4;
            inDatagram[2] = ele1;
            inDatagram[3] = ele2;
            inDatagram[4] = ele3;
            inDatagram[5] = ele4;
            if (!SetFeature(hUsbDevice, inDatagram, 5))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);
            return 0;

        }

        /// <summary>
        /// Sends command 1, then reads back a single byte that becomes Version.
        /// </summary>
        Int32 GetIDVersion(ref Int16 Version, String Path)
        {
            Byte[] inDatagram = new Byte[25];
            Byte[] outdatagram = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inDatagram[1] = 1;
            if (!SetFeature(hUsbDevice, inDatagram, 1))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            if (!GetFeature(hUsbDevice, outdatagram, 1))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);
            Version = outdatagram[0];
            return 0;
        }

        /// <summary>
        /// Sends command 2 and reads 8 bytes, packed big-endian into two ints. Bytes 01 02 03 04 05
        /// 06 07 08 give ID_1 = 0x01020304 and ID_2 = 0x05060708. A leading byte of 0x80 or more
        /// makes the value negative.
        /// </summary>
        Int32 NT_GetID(ref Int32 ID_1, ref Int32 ID_2, String Path)
        {

            Int32[] ID = new Int32[8];
            Byte[] inDatagram = new Byte[25];
            Byte[] outdatagram = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inDatagram[1] = 2;
            if (!SetFeature(hUsbDevice, inDatagram, 1))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            if (!GetFeature(hUsbDevice, outdatagram, 8))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);
            ID[0] = outdatagram[0];
            ID[1] = outdatagram[1];
            ID[2] = outdatagram[2];
            ID[3] = outdatagram[3];
            ID[4] = outdatagram[4];
            ID[5] = outdatagram[5];
            ID[6] = outdatagram[6];
            ID[7] = outdatagram[7];
            ID_1 = (ID[3] | ID[2] << 8 | ID[1] << 16 | ID[0] << 24);
            ID_2 = (ID[7] | ID[6] << 8 | ID[5] << 16 | ID[4] << 24);
            return 0;
        }

        /// <summary>
        /// Reads nlen bytes (at most 16) of protected memory at address into OutData from pos,
        /// sending the password for the key to check. Returns -81 for an address outside
        /// 0..MAX_LEN, -87 for nlen over 16, -88 when address + nlen passes MAX_LEN, -93 or -94
        /// when the request or reply fails, and -83 when the key's status byte is not zero.
        /// </summary>
        Int32 Y_Read(Byte[] OutData, Int32 address, Int32 nlen, Byte[] password, String Path, Int32 pos)
        {

            Int32 i, adr1, adr2;
            Byte[] inbuf = new Byte[25];
            Byte[] outbuf = new Byte[25];
            if ((address > MAX_LEN) || (address < 0))
            {
                return -81;
            }
            if (nlen > 16)
            {
                return -87;
            }
            if (nlen + address > MAX_LEN)
            {
                return -88;
            }
            // The address goes out as two bytes, the high part doubled and then the low byte. For
            // 300: 300 >> 8 = 1, doubled to 2, and 300 & 0xff = 44.
            adr1 = address >> 8;
            adr1 = adr1 * 2;
            adr2 = address & 0xff;
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            // Request layout: command 0x10 at 1, address bytes at 2 and 3, length at 4, and the
            // 8-byte password at 5..12. SetFeature copies indices 1..13.
            inbuf[1] = 0x10;
            inbuf[2] = (Byte)adr1;
            inbuf[3] = (Byte)adr2;
            inbuf[4] = (Byte)nlen;
            for (i = 0; i <= 7; i++)
            {
                inbuf[5 + i] = password[i];
            }
            if (!SetFeature(hUsbDevice, inbuf, 13))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            // The reply carries a status byte at index 0 followed by nlen data bytes, hence nlen +
            // 1.
            if (!GetFeature(hUsbDevice, outbuf, nlen + 1))
            {
                CloseHandle(hUsbDevice);
                return -94;

            }
            CloseHandle(hUsbDevice);
            if (outbuf[0] != 0x00)
            {
                return -83;
            }
            for (i = 0; i < nlen; i++)
            {
                OutData[i + pos] = outbuf[i + 1];
            }
            return 0;
        }

        /// <summary>
        /// Writes up to 8 bytes from indata, starting at pos, to protected memory at address. It
        /// uses command 0x11 and the same address and password layout as Y_Read. The range check
        /// reaches 17 bytes past MAX_LEN, so the password slots can be written: 2040 + 8 - 1 =
        /// 2047, within 2031 + 17 = 2048. Returns -82 when the status byte is not zero.
        /// </summary>
        Int32 Y_Write(Byte[] indata, Int32 address, Int32 nlen, Byte[] password, String Path, Int32 pos)
        {

            Int32 adr1, adr2, i;
            Byte[] inbuf = new Byte[25];
            Byte[] outbuf = new Byte[25];
            if (nlen > 8)
            {
                return -87;
            }
            if ((address + nlen - 1 > MAX_LEN + 17) || (address < 0))
            {
                return -81;
            }
            adr1 = address >> 8;
            adr1 = adr1 * 2;
            adr2 = address & 0xff;
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inbuf[1] = 0x11;
            inbuf[2] = (Byte)adr1;
            inbuf[3] = (Byte)adr2;
            inbuf[4] = (Byte)nlen;
            for (i = 0; i <= 7; i++)
            {
                inbuf[5 + i] = password[i];
            }
            // Data follows the password from index 13, so the report carries 13 + nlen bytes after
            // the unused index 0.
            for (i = 0; i < nlen; i++)
            {
                inbuf[13 + i] = indata[i + pos];
            }
            if (!SetFeature(hUsbDevice, inbuf, 13 + nlen))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            if (!GetFeature(hUsbDevice, outbuf, 2))
            {
                CloseHandle(hUsbDevice);
                return -94;
            }
            CloseHandle(hUsbDevice);
            if (outbuf[0] != 0x00)
            {
                return -82;
            }
            return 0;
        }

        /// <summary>
        /// Has the key transform one 8-byte block. InBuf[pos..pos+7] go out with command 0x08 and 9
        /// reply bytes come back, the first 8 written to outbuf[pos..pos+7]. The output is copied
        /// before the ninth byte is checked, so outbuf changes even when -20 is returned for a
        /// status other than 0x55.
        /// </summary>
        Int32 NT_Cal(byte[] InBuf, byte[] outbuf, string Path, Int32 pos)
        {
            Int32 i;
            Byte[] inbuf = new Byte[25];
            Byte[] out_buf = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inbuf[1] = 0x08;
            for (i = 2; i <= 9; i++)
            {
                inbuf[i] = InBuf[i - 2 + pos];
            }
            if (!SetFeature(hUsbDevice, inbuf, 9))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            if (!GetFeature(hUsbDevice, out_buf, 9))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            CloseHandle(hUsbDevice);

            for (i = 0; i < 8; i++)
            {
                outbuf[i + pos] = out_buf[i];
            }
            if (out_buf[8] != 0x55)
            {
                return -20;
            }
            return 0;
        }

        /// <summary>
        /// Loads 8 bytes of the key's calculation key from indata[pos..pos+7] with command 0x09.
        /// IsHi in byte 2 selects which half is set. A nonzero reply status gives -82.
        /// </summary>
        Int32 NT_SetCal_2(byte[] indata, Byte IsHi, string Path, Int16 pos)
        {
            Int32 i;
            Byte[] inbuf = new Byte[25];
            Byte[] outbuf = new Byte[25];
            Int32 hUsbDevice = new Int32();
            if (OpenMyDevice(ref hUsbDevice, Path) != 0)
            {
                return -92;
            }
            inbuf[1] = 0x09;
            inbuf[2] = IsHi;
            for (i = 0; i < 8; i++)
            {
                inbuf[3 + i] = indata[i + pos];
            }
            if (!SetFeature(hUsbDevice, inbuf, 11))
            {
                CloseHandle(hUsbDevice);
                return -93;
            }
            if (!GetFeature(hUsbDevice, outbuf, 2))
            {
                CloseHandle(hUsbDevice);
                return -94;
            }
            CloseHandle(hUsbDevice);
            if (outbuf[0] != 0x00)
            {
                return -82;
            }
            return 0;
        }

        /// <summary>
        /// Combines the four bytes from NT_Read little-endian, with ele1 as the low byte, so 78 56
        /// 34 12 gives 0x12345678. When NT_Read fails the bytes stay 0, so out_data becomes 0 and
        /// the error is returned.
        /// </summary>
        int ReadDword(ref int out_data, String Path)
        {
            Byte ele1 = 0, ele2 = 0, ele3 = 0, ele4 = 0;
            int result = NT_Read(ref ele1, ref ele2, ref ele3, ref ele4, Path);
            Int32 l1, l2, l3, l4;
            l1 = ele1;
            l2 = ele2;
            l3 = ele3;
            l4 = ele4;
            out_data = (l1 + (l2 << 8) + (l3 << 16) + (l4 << 24));
            return result;
        }

        /// <summary>
        /// Splits in_data little-endian, low byte first, matching ReadDword; 0x12345678 goes out as
        /// 78 56 34 12.
        /// </summary>
        int WriteDword(int in_data, String Path)
        {
            Byte ele1 = (Byte)(in_data & 0xff);
            Byte ele2 = (Byte)((in_data >> 8) & 0xff);
            Byte ele3 = (Byte)((in_data >> 16) & 0xff);
            Byte ele4 = (Byte)((in_data >> 24) & 0xff);

            return NT_Write(ele1, ele2, ele3, ele4, Path);
        }

        int WriteDword_2(int in_data, String Path)
        {
            Byte ele1 = (Byte)(in_data & 0xff);
            Byte ele2 = (Byte)((in_data >> 8) & 0xff);
            Byte ele3 = (Byte)((in_data >> 16) & 0xff);
            Byte ele4 = (Byte)((in_data >> 24) & 0xff);
            return NT_Write_2(ele1, ele2, ele3, ele4, Path);
        }
        #endregion


        #region 调用的函数

        /// <summary>
        /// Each public device method follows this pattern: create or open the shared "realestate"
        /// semaphore, wait on it, run the private operation, then release and close it. Operations
        /// from different callers therefore do not interleave on the key.
        /// </summary>
        public Int32 NT_GetIDVersion(ref Int16 Version, string Path)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = GetIDVersion(ref Version, Path);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        public Int32 GetID(ref Int32 ID_1, ref Int32 ID_2, string Path)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = NT_GetID(ref ID_1, ref ID_2, Path);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        public Int32 sRead(ref Int32 in_data, string Path)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = ReadDword(ref in_data, Path);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        public Int32 sWrite(Int32 out_data, string Path)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = WriteDword(out_data, Path);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        /// <summary>
        /// Writes nlen bytes to protected memory in chunks Y_Write accepts. The first part reaches
        /// the next 16-byte boundary and the rest follows, each split into 8-byte writes with a
        /// shorter last one. For address 10 and nlen 20: 6 bytes at 10 from indata[0], 8 at 16 from
        /// indata[6], then 6 at 24 from indata[14]. The semaphore is held throughout and released
        /// on every early error return.
        /// </summary>
        public Int32 YWrite(Byte[] indata, Int32 address, Int32 nlen, string HKey, string LKey, string Path)
        {
            Int32 err = 0;
            Byte[] password = new Byte[8];
            if ((address + nlen - 1 > MAX_LEN) || (address < 0))
            {
                return -81;
            }
            myconvert(HKey, LKey, password);
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            Int32 i;
            // j is the offset within the current 16-byte row, and tmp is how many bytes fit before
            // that row ends, capped at nlen.
            Int32 j = address % 16;
            Int32 tmp = 16 - j;
            if (tmp > nlen)
                tmp = nlen;
            if (tmp > 0)
            {
                for (i = 0; i < tmp / 8; i++)
                {
                    err = Y_Write(indata, address + i * 8, 8, password, Path, 8 * i);

                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
                if (tmp - 8 * i > 0)
                {
                    err = Y_Write(indata, address + i * 8, tmp - i * 8, password, Path, 8 * i);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
            }
            // The remaining bytes now start on a 16-byte boundary, so each later write stays
            // inside one 16-byte row.
            nlen = nlen - tmp;
            address = address + tmp;
            if (nlen > 0)
            {
                for (i = 0; i < nlen / 8; i++)
                {
                    err = Y_Write(indata, address + i * 8, 8, password, Path, tmp + 8 * i);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
                if (nlen - 8 * i > 0)
                {
                    err = Y_Write(indata, address + i * 8, nlen - i * 8, password, Path, tmp + 8 * i);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;

        }

        /// <summary>
        /// Reads nlen bytes in 16-byte chunks plus a shorter final one, each landing at the
        /// matching offset in OutData. nlen 40 gives reads of 16 at address, 16 at address + 16,
        /// and 8 at address + 32. The semaphore is held throughout and released on every early
        /// return.
        /// </summary>
        public Int32 YRead(Byte[] OutData, Int16 address, Int16 nlen, string HKey, string LKey, string Path)
        {
            Int32 err = 0;
            Byte[] password = new Byte[8];
            if ((address + nlen - 1 > MAX_LEN) || ((address < 0)))
            {
                return -81;
            }

            myconvert(HKey, LKey, password);
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            Int32 i;
            for (i = 0; i < nlen / 16; i++)
            {
                err = Y_Read(OutData, address + i * 16, 16, password, Path, i * 16);
                if (err != 0)
                {
                    ReleaseSemaphore(Sm, 1, 0);
                    CloseHandle(Sm);
                    return err;
                }
            }
            if (nlen - 16 * i > 0)
            {
                err = Y_Read(OutData, address + i * 16, nlen - 16 * i, password, Path, 16 * i);
                if (err != 0)
                {
                    ReleaseSemaphore(Sm, 1, 0);
                    CloseHandle(Sm);
                    return err;
                }
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        public Int32 FindPort_2(Int32 start, Int32 in_data, Int32 verf_data, ref string OutPath)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = NT_FindPort_2(start, in_data, verf_data, ref OutPath);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        public Int32 FindPort(Int32 start, ref string OutPath)
        {
            Int32 result;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = NT_FindPort(start, ref OutPath);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        public Int32 sWrite_2(Int32 out_data, string Path)
        {
            Int32 err;
            Int32 Sm = 0;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            err = WriteDword_2(out_data, Path);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Left-pads with '0' to 8 characters, so "1A2B" becomes "00001A2B"; a key of 8 or more
        /// characters is unchanged.
        /// </summary>
        private String AddZero(String InKey)
        {
            Int32 len = InKey.Length;
            for (Int32 i = len; i <= 7; i++)
            {
                InKey = "0" + InKey;
            }
            return InKey;
        }

        /// <summary>
        /// Builds the 8-byte password: the padded HKey gives bytes 0..3 and the padded LKey bytes
        /// 4..7, two hex characters each. "1A2B" and "FF" give 00 00 1A 2B 00 00 00 FF. Only the
        /// first 8 characters of a longer key are used.
        /// </summary>
        private void myconvert(String HKey, String LKey, Byte[] out_data)
        {
            HKey = AddZero(HKey);
            LKey = AddZero(LKey);
            Int32 i;
            for (i = 0; i <= 3; i++)
            {
                out_data[i] = (Byte)(HexToInt(HKey.Substring(i * 2, 2)));
            }
            for (i = 0; i <= 3; i++)
            {
                out_data[i + 4] = (Byte)(HexToInt(LKey.Substring(i * 2, 2)));
            }
        }


        /// <summary>
        /// Writes the new 8-byte read password into the slot at MAX_LEN + 1 = 2032, sending W_HKey
        /// and W_LKey as the password for the write.
        /// </summary>
        public Int32 SetReadPassword(String W_HKey, String W_LKey, String new_HKey, String new_LKey, String Path)
        {
            Int32 err, Sm;
            Byte[] password = new Byte[8];
            Byte[] new_password = new Byte[8];
            myconvert(W_HKey, W_LKey, password);
            myconvert(new_HKey, new_LKey, new_password);
            Int16 add = MAX_LEN + 1;
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            // Position 0 and length 8 send the whole new password in one Y_Write, whose wider
            // range check accepts this address.
            err = Y_Write(new_password, add, 8, password, Path, 0);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Same as SetReadPassword, but writes into the slot at MAX_LEN + 1 + 8 = 2040.
        /// </summary>
        public Int32 SetWritePassword(String W_HKey, String W_LKey, String new_HKey, String new_LKey, String Path)
        {
            Int32 err, Sm;
            Byte[] password = new Byte[8];
            Byte[] new_password = new Byte[8];
            myconvert(W_HKey, W_LKey, password);
            myconvert(new_HKey, new_LKey, new_password);
            Int16 add = MAX_LEN + 1 + 8;
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            err = Y_Write(new_password, add, 8, password, Path, 0);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Writes the ANSI bytes of InString, without a terminating zero, from address, using the
        /// same chunking as YWrite. Returns -47 when address + length passes MAX_LEN. An empty
        /// string writes nothing and returns 0.
        /// </summary>
        public Int32 YWriteString(string InString, Int32 address, string HKey, string LKey, string Path)
        {
            Int32 err = 0;
            Byte[] password = new Byte[8];
            if (address < 0)
            {
                return -81;
            }
            myconvert(HKey, LKey, password);

            Int32 Sm;
            // lstrlenA counts ANSI bytes, which can exceed InString.Length when the code page
            // encodes a character in more than one byte.
            Int32 slen = lstrlenA(InString);
            Int32 adr, tmp;
            Byte[] InData = new Byte[slen];
            CopyStringToByte(InData, InString, slen);
            adr = address + slen;
            if (adr > MAX_LEN)
            {
                return -47;
            }
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            Int32 i;
            Int32 j = address % 16;
            tmp = 16 - j;
            if (tmp > slen)
            {
                tmp = slen;
            }
            if (tmp > 0)
            {
                for (i = 0; i < tmp / 8; i++)
                {
                    err = Y_Write(InData, address + i * 8, 8, password, Path, i * 8);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
                if (tmp - 8 * i > 0)
                {
                    err = Y_Write(InData, address + i * 8, tmp - i * 8, password, Path, 8 * i);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
            }
            slen = slen - tmp;
            address = address + tmp;
            if (slen > 0)
            {
                for (i = 0; i < slen / 8; i++)
                {
                    err = Y_Write(InData, address + i * 8, 8, password, Path, tmp + i * 8);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
                if (slen - 8 * i > 0)
                {
                    err = Y_Write(InData, address + i * 8, slen - i * 8, password, Path, tmp + 8 * i);
                    if (err != 0)
                    {
                        ReleaseSemaphore(Sm, 1, 0);
                        CloseHandle(Sm);
                        return err;
                    }
                }
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Reads nlen bytes of protected memory into a temporary array in the same 16-byte chunks
        /// as YRead, then turns them into OutString through the StringBuilder. The password is
        /// built before the address is checked.
        /// </summary>
        public Int32 YReadString(ref string OutString, Int32 address, Int32 nlen, string HKey, string LKey, string Path)
        {
            Int32 err = 0;
            Byte[] password = new Byte[8];
            Int32 i, Sm, add;
            Byte[] tmpoutstr = new Byte[nlen];
            myconvert(HKey, LKey, password);
            if (address < 0)
            {
                return -81;
            }
            // Returns -47 when address + nlen passes MAX_LEN; for example, 2020 + 16 = 2036 is
            // refused.
            add = address + nlen;
            if (add > MAX_LEN)
            {
                return -47;
            }
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            for (i = 0; i < nlen / 16; i++)
            {
                err = Y_Read(tmpoutstr, address + i * 16, 16, password, Path, i * 16);
                if (err != 0)
                {
                    ReleaseSemaphore(Sm, 1, 0);
                    CloseHandle(Sm);
                    return err;
                }
            }
            if (nlen - 16 * i > 0)
            {
                err = Y_Read(tmpoutstr, address + i * 16, nlen - 16 * i, password, Path, 16 * i);
                if (err != 0)
                {
                    ReleaseSemaphore(Sm, 1, 0);
                    CloseHandle(Sm);
                    return err;
                }
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            StringBuilder OutstrTmp = new StringBuilder("", nlen);
            for (i = 0; i < nlen; i++)
            {
                OutstrTmp.Append((Byte)0);

            }
            CopyByteToString(OutstrTmp, tmpoutstr, nlen);
            OutString = OutstrTmp.ToString();
            return err;
        }

        /// <summary>
        /// Parses Key as hex and loads it in two halves: first bytes 8..15 with IsHi 0, then, only
        /// if that succeeds, bytes 0..7 with IsHi 1. Key needs at least 32 hex characters, and only
        /// the first 16 bytes are sent.
        /// </summary>
        public Int32 SetCal_2(String Key, String Path)
        {
            Int32 err, Sm;
            Byte[] indata = new Byte[16];
            HexStringToByteArray(Key, ref indata);
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            err = NT_SetCal_2(indata, 0, Path, 8);
            if (err == 0)
            {
                err = NT_SetCal_2(indata, 1, Path, 0);
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Runs one 8-byte block through the key's calculation under the semaphore, using InBuf and
        /// outbuf from offset 0.
        /// </summary>
        public Int32 Cal(Byte[] InBuf, Byte[] outbuf, String Path)
        {
            Int32 err, Sm;
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            err = NT_Cal(InBuf, outbuf, Path, 0);
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return err;
        }

        /// <summary>
        /// Encrypts a string on the key and returns uppercase hex in OutString. The ANSI bytes plus
        /// the terminating zero are padded to a multiple of 8, at least 8, and each block goes
        /// through NT_Cal at its own offset. On an error the loop stops and unprocessed blocks stay
        /// as plain bytes. The hex of the whole buffer is still produced, along with the error
        /// code.
        /// </summary>
        public Int32 EncString(string InString, ref string OutString, String Path)
        {
            Int32 Sm;
            Byte[] InData, OutData;
            Int32 len, err;
            err = 0;
            Int32 StrLen = lstrlenA(InString) + 1;
            Int32 StrLen1 = StrLen;
            if (StrLen % 8 != 0)
            {
                StrLen = (StrLen + 7) / 8 * 8;
            }
            InData = new Byte[StrLen];
            OutData = new Byte[StrLen];
            // Copies StrLen1 bytes so the terminating zero is included, while the padding after it
            // stays zero.
            CopyStringToByte(InData, InString, StrLen1);
            InData.CopyTo(OutData, 0);
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            for (len = 0; len <= StrLen - 8; len = len + 8)
            {
                err = NT_Cal(InData, OutData, Path, len);
                if (err != 0)
                    break;
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            OutString = "";
            for (len = 0; len < StrLen; len++)
            {
                OutString = OutString + OutData[len].ToString("X2");
            }
            return err;

        }

        /// <summary>
        /// Writes in_data and, only if that succeeds, reads the value back into out_data. Both
        /// steps run under one semaphore hold, so no other caller can act in between.
        /// </summary>
        public Int32 sWriteEx(Int32 in_data, ref Int32 out_data, string Path)
        {
            int result;
            Int32 Sm;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = WriteDword(in_data, Path);
            if (result == 0)
            {
                result = ReadDword(ref out_data, Path);
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }

        /// <summary>
        /// Same as sWriteEx, but the write goes out with command 4 through WriteDword_2.
        /// </summary>
        public Int32 sWrite_2Ex(Int32 in_data, ref  Int32 out_data, string Path)
        {
            int result;
            Int32 Sm;
            // 互斥量
            Sm = CreateSemaphore(0, 1, 1, "realestate");
            WaitForSingleObject(Sm, INFINITE);
            result = WriteDword_2(in_data, Path);
            if (result == 0)
            {
                result = ReadDword(ref out_data, Path);
            }
            ReleaseSemaphore(Sm, 1, 0);
            CloseHandle(Sm);
            return result;
        }
        #endregion
    }
}
