namespace SuperMap.RealEstate.SecurityDevice.UsbKey.x86
{
    /// <summary>
    /// 32 位进程的加密锁，调用与 x64 相同的驱动函数
    /// </summary>
    class UsbKey2000 : SuperMap.RealEstate.SecurityDevice.UsbKey.x64.UsbKey2000
    {
    }
}
