/*
 * Declares, as an internal interface, the operations a USB key implementation provides: finding a
 * device path, reading an ID version, changing read and write passwords, and reading or writing
 * strings at an address, each returning an int.
 */
namespace SuperMap.RealEstate.SecurityDevice.UsbKey
{
    interface IUsbKey2000
    {
        int FindPort(int start, ref string OutPath);
        int NT_GetIDVersion(ref System.Int16 Version, string Path);
        int SetReadPassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string Path);
        int SetWritePassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string Path);
        int YReadString(ref string OutString, int address, int nlen, string HKey, string LKey, string Path);
        int YWriteString(string InString, int address, string HKey, string LKey, string Path);
    }
}
