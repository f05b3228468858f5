/*
 * Abstract contract for a client key: subclasses open, reset, read and write it, report success as
 * a bool and leave a description of the last operation in Message. Close defaults to doing nothing
 * and returning true.
 */
namespace SuperMap.RealEstate.SecurityDevice
{
    /// <summary>
    /// 客户端安全设备（数字证书）
    /// </summary>
    public abstract class ClientSecurityDevice
    {
        /// <summary>
        /// 最近一次操作的消息
        /// </summary>
        public string Message { get; protected set; }

        public abstract bool Open(int index = 0);

        public virtual bool Close(int index = 0)
        {
            return true;
        }

        public abstract string Version { get; }

        public abstract bool Reset(int length = 500);

        public abstract bool Read(out ClientSecurityDeviceObject keyInfo);

        public abstract bool Write(ClientSecurityDeviceObject keyInfo, string password);
    }
}
