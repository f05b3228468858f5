/*
 * Wraps the USB key's native driver by choosing, at construction, the 64-bit or 32-bit
 * implementation that matches the running process and forwarding every instance call to it. The
 * static lstrlenA makes the same choice on each call, since it has no instance to use. Methods
 * return the driver's integer status unchanged. Callers in this program treat 0 as success and
 * take the key path from FindPort.
 */
using System;

namespace SuperMap.RealEstate.SecurityDevice.UsbKey
{
    class UsbKey2000
    {
        /// <summary>
        /// Set once in the constructor to one of the two implementations, so it is never null after
        /// construction.
        /// </summary>
        private IUsbKey2000 _ILicenseKey;
        public UsbKey2000()
        {
            // A process can only load native code of its own bitness, so the choice follows the
            // process rather than the operating system.
            if (Environment.Is64BitProcess)
            {
                _ILicenseKey = new SuperMap.RealEstate.SecurityDevice.UsbKey.x64.UsbKey2000();
            }
            else
            {
                _ILicenseKey = new SuperMap.RealEstate.SecurityDevice.UsbKey.x86.UsbKey2000();
            }
        }

        /// <summary>
        /// Returns the byte length of the string in the ANSI encoding; callers use it to advance
        /// write positions on the key.
        /// </summary>
        public static int lstrlenA(string InString)
        {
            if (Environment.Is64BitProcess)
            {
                return SuperMap.RealEstate.SecurityDevice.UsbKey.x64.UsbKey2000.lstrlenA(InString);
            }
            else
            {
                return SuperMap.RealEstate.SecurityDevice.UsbKey.x86.UsbKey2000.lstrlenA(InString);
            }
        }

        /// <summary>
        /// Fills OutPath with the path of the key found from index start; that path is what the
        /// other methods take as Path.
        /// </summary>
        public int FindPort(int start, ref string OutPath)
        {
            return _ILicenseKey.FindPort(start, ref OutPath);
        }

        /// <summary>
        /// NT读加密锁的版本
        /// </summary>
        public int NT_GetIDVersion(ref short Version, string Path)
        {
            return _ILicenseKey.NT_GetIDVersion(ref Version, Path);
        }

        /// <summary>
        /// 设置加密锁读密码（密码位数不能高于8位,不能低于4位）
        /// </summary>
        public int SetReadPassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string Path)
        {
            return _ILicenseKey.SetReadPassword(W_HKey, W_LKey, new_HKey, new_LKey, Path);
        }

        /// <summary>
        /// 设置加密锁写密码（密码位数不能高于8位,不能低于4位）
        /// </summary>
        public int SetWritePassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string Path)
        {
            return _ILicenseKey.SetWritePassword(W_HKey, W_LKey, new_HKey, new_LKey, Path);
        }

        public int YReadString(ref string OutString, int address, int nlen, string HKey, string LKey, string Path)
        {
            return _ILicenseKey.YReadString(ref OutString, address, nlen, HKey, LKey, Path);
        }

        public int YWriteString(string InString, int address, string HKey, string LKey, string Path)
        {
            return _ILicenseKey.YWriteString(InString, address, HKey, LKey, Path);
        }
    }
}
