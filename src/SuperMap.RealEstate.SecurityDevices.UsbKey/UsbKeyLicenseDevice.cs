/*
 * Implements the client security device on a USB key by storing five string fields in the key's
 * memory, which is guarded by read and write passwords. Open locates the key and stores its path,
 * which every later call passes to the wrapper, so Open must succeed first. Each field has a
 * fixed-width header at its own address holding the value's byte count in decimal. The values
 * themselves lie one after another from StartIndex, tracked by a running cursor. Write and Read
 * walk the fields in the same order, since each value's address depends on the lengths before it.
 */
using System;

namespace SuperMap.RealEstate.SecurityDevice
{
    /// <summary>
    /// 加密锁辅助类
    /// </summary>
    public class UsbKeyLicenseDevice : SuperMap.RealEstate.SecurityDevice.ClientSecurityDevice
    {
        /// <summary>
        /// Wrapper that picks the 32-bit or 64-bit native implementation; every device call below
        /// treats a return of 0 as success.
        /// </summary>
        private SuperMap.RealEstate.SecurityDevice.UsbKey.UsbKey2000 _UsbKey2000 = new SuperMap.RealEstate.SecurityDevice.UsbKey.UsbKey2000();
        /// <summary>
        /// Path of the key found by Open; it stays empty until Open succeeds.
        /// </summary>
        private string _KeyPath = string.Empty;
        private string _Message = string.Empty;

        /// <summary>
        /// ResetPassWord treats this password as the key's factory state. The read and write
        /// passwords below are installed by Reset and used for all later reads and writes, each
        /// passed as both the high and the low half.
        /// </summary>
        private const string PassWord_Default = "FFFFFFFF";
        private const string PassWord_Read = "QPWOEIRU";
        private const string PassWord_Write = "UTMSJDEF";

        public override bool Open(int index = 0)
        {
            // A nonzero result means no key was found at this index; _KeyPath is only meaningful
            // after a zero result.
            if (_UsbKey2000.FindPort(index, ref _KeyPath) != 0)
            {
                Message = "请插入数字证书。";
                return false;
            }
            else
            {
                Message = "成功找到数字证书。";
                return true;
            }
        }

        public override bool Close(int index = 0)
        {
            return base.Close(index);
        }

        public override string Version
        {
            get
            {
                // Returns an empty string instead of a number when the version query fails.
                short keyVer = 0;
                if (_UsbKey2000.NT_GetIDVersion(ref keyVer, _KeyPath) != 0)
                {
                    return string.Empty;
                }

                return keyVer.ToString();
            }
        }

        public override bool Reset(int length = 500)
        {
            // Passwords are reset first because ResetDevice writes with the write password that
            // ResetPassWord installs.
            Message = "正在初始化数字证书...";

            //重置密码
            if (!this.ResetPassWord())
            {
                return false;
            }

            //重置数据
            if (!this.ResetDevice(length))
            {
                return false;
            }

            Message = "成功初始化数字证书。";
            return true;

        }

        /// <summary>
        /// 读取设备
        /// </summary>
        /// <param name="start">开始位置</param>
        /// <param name="length">长度</param>
        private int ReadDeviceLength(int start, int length)
        {
            // ReadDevice returns empty on failure, so a failed read and a non-numeric header both
            // yield 0.
            string value = this.ReadDevice(start, length);

            int _value = 0;
            if (!Int32.TryParse(value, out _value))
            {
                _value = 0;
            }

            return _value;
        }

        /// <summary>
        /// 读取设备
        /// </summary>
        /// <param name="start">开始位置</param>
        /// <param name="length">长度</param>
        private string ReadDevice(int start, int length)
        {
            string value = string.Empty;

            // Both password halves are the read password installed by ResetPassWord.
            if (_UsbKey2000.YReadString(ref value, start, length, PassWord_Read, PassWord_Read, _KeyPath) != 0)
            {
                return string.Empty;
            }

            // Trimming strips the space padding, so a header written as "12 " reads back as "12".
            value = value.Trim();
            return value;
        }

        /// <summary>
        /// 写入设备
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="start">起始位置</param>
        /// <param name="lastIndex">末位位置</param>
        private bool WriteDevice(string value, int start, ref int lastIndex)
        {
            // Length is counted in ANSI bytes rather than UTF-16 chars, so the cursor moves by the
            // bytes the key actually stores.
            int valueLength = SuperMap.RealEstate.SecurityDevice.UsbKey.UsbKey2000.lstrlenA(value);
            if (_UsbKey2000.YWriteString(value, start, PassWord_Write, PassWord_Write, _KeyPath) != 0)
            {
                Message = "写入数字证书失败。";
                return false;
            }

            // When a caller passes the same variable as start and lastIndex, it acts as a cursor
            // moved past the written bytes; for example, start 100 with "abc" gives 103.
            lastIndex = start + valueLength;
            return true;
        }

        /// <summary>
        /// 重置设备信息
        /// </summary>
        /// <param name="start">开始索引</param>
        /// <param name="length">长度</param>
        private bool ResetInfo(int start, int length, ref int lastIndex)
        {
            //读取旧设备
            int valueLength = this.ReadDeviceLength(start, length);

            //写入值长度为默认长度
            string value = "0";
            // The header is set to "0" padded to the header width; a width of 3 gives "0  ".
            value = value.PadRight(length, ' ');
            this.WriteDevice(value, start, ref valueLength);

            //写入值为空
            value = "";
            value = value.PadRight(valueLength, ' ');
            // Blanks the data slot at the cursor and moves the cursor past it.
            return this.WriteDevice(value, lastIndex, ref lastIndex);

        }

        /// <summary>
        /// 重置设备
        /// </summary>
        private bool ResetDevice(int length)
        {
            // Cursor for the data area; the field order here matches Write and Read.
            int currentIndex = SecurityDevice.ClientSecurityDeviceObject.StartIndex;

            //客户端名称
            if (!this.ResetInfo(ClientSecurityDeviceObject.StartIndex_Name, 3, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }

            //用户
            if (!this.ResetInfo(ClientSecurityDeviceObject.StartIndex_User, 2, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }

            //互验码
            if (!this.ResetInfo(ClientSecurityDeviceObject.StartIndex_Key, 4, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }

            //日期
            if (!this.ResetInfo(ClientSecurityDeviceObject.StartIndex_Date, 2, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }

            //Url
            if (!this.ResetInfo(ClientSecurityDeviceObject.StartIndex_Url, 3, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }


            //重置没用的区域
            string value = ""; value = value.PadRight(length, ' ');
            // After the fields, this writes length spaces from StartIndex (500 by default),
            // clearing the data area from its start no matter where the cursor reached.
            if (!this.WriteDevice(value, ClientSecurityDeviceObject.StartIndex, ref currentIndex))
            {
                Message = "重置数字证书「数据区」失败。";
                return false;
            }

            return true;
        }
     
        /// <summary>
        /// 重置密码
        /// </summary>
        private bool ResetPassWord()
        {
            // This first tries to change the write password from the custom one back to the
            // default, which succeeds when the key was set up before.
            if (_UsbKey2000.SetWritePassword(PassWord_Write, PassWord_Write, PassWord_Default, PassWord_Default, _KeyPath) != 0)
            {
                // If that fails, a default-to-default change checks that the key already has the
                // default write password; only when this also fails does the reset stop.
                if (_UsbKey2000.SetWritePassword(PassWord_Default, PassWord_Default, PassWord_Default, PassWord_Default, _KeyPath) != 0)
                {
                    Message = "重置写入密码失败。";
                    return false;
                }
            }


            // With the default in place, the custom write password is installed.
            if (_UsbKey2000.SetWritePassword(PassWord_Default, PassWord_Default, PassWord_Write, PassWord_Write, _KeyPath) != 0)
            {
                Message = "设置写入密码失败。";
                return false;
            }

            // The read password is set using the new write password as authorization, so this step
            // must follow the write password change.
            if (_UsbKey2000.SetReadPassword(PassWord_Write, PassWord_Write, PassWord_Read, PassWord_Read, _KeyPath) != 0)
            {
                Message = "设置读取密码失败。";
                return false;
            }

            return true;
        }


        public override bool Read(out SecurityDevice.ClientSecurityDeviceObject keyInfo)
        {
            // Created before reading so the out parameter is set even on failure; fields read
            // before an error keep their values.
            keyInfo = new SecurityDevice.ClientSecurityDeviceObject();

            try
            {
                Message = "正在读取数字证书...";
                // Fields must be read in the order Write used, since each value starts where the
                // previous one ended.
                int currentIndex = SecurityDevice.ClientSecurityDeviceObject.StartIndex;

                //名称
                keyInfo.Name = this.ReadInfo(ClientSecurityDeviceObject.StartIndex_Name, 3, ref currentIndex);

                //用户
                keyInfo.User = this.ReadInfo(ClientSecurityDeviceObject.StartIndex_User, 2, ref currentIndex);


                //密钥
                keyInfo.Key = this.ReadInfo(ClientSecurityDeviceObject.StartIndex_Key, 4, ref currentIndex);

                //日期
                keyInfo.Date = this.ReadInfo(ClientSecurityDeviceObject.StartIndex_Date, 2, ref currentIndex);

                //Url
                keyInfo.Url = this.ReadInfo(ClientSecurityDeviceObject.StartIndex_Url, 3, ref currentIndex);

                Message = "成功读取数字证书。";
                return true;
            }
            catch (Exception ex)
            {
                // ReadInfo throws when a header is not a number, and that exception's message is
                // appended here.
                Message = "读取数字证书失败，" + ex.Message;
                return false;
            }
        }

        public override bool Write(SecurityDevice.ClientSecurityDeviceObject keyInfo, string password)
        {
            Message = "正在写入数字证书...";
            //密钥错误
            if (password != "SuperMap.RealEstate.SecurityDevices")
            {
                // Any password other than the expected constant stops the write before the key is
                // touched.
                Message = "写入数字证书失败「密钥错误」";
                return false;
            }

            // Each WriteInfo moves this cursor forward by the byte length of its value.
            int currentIndex = SuperMap.RealEstate.SecurityDevice.ClientSecurityDeviceObject.StartIndex;

            //客户端名称
            if (!this.WriteInfo(keyInfo.Name, ClientSecurityDeviceObject.StartIndex_Name, 3, ref currentIndex))
            {
                Message = "写入数字证书失败。";
                return false;
            }

            //用户
            if (!this.WriteInfo(keyInfo.User, ClientSecurityDeviceObject.StartIndex_User, 2, ref currentIndex))
            {
                Message = "写入数字证书失败。";
                return false;
            }

            //互验码
            if (!this.WriteInfo(keyInfo.Key, ClientSecurityDeviceObject.StartIndex_Key, 4, ref currentIndex))
            {
                Message = "写入数字证书失败。";
                return false;
            }

            //日期
            if (!this.WriteInfo(keyInfo.Date, ClientSecurityDeviceObject.StartIndex_Date, 2, ref currentIndex))
            {
                Message = "写入数字证书失败。";
                return false;
            }

            //Url
            if (!this.WriteInfo(keyInfo.Url, ClientSecurityDeviceObject.StartIndex_Url, 3, ref currentIndex))
            {
                Message = "写入数字证书失败。";
                return false;
            }

            Message = "成功写入数字证书。";
            return true;
        }


        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="keyStart">属性开始</param>
        /// <param name="length">属性长度</param>
        /// <param name="valueStart">内容开始</param>
        private bool WriteInfo(string value, int keyStart, int length, ref int valueStart)
        {
            //获取长度
            int keyLength = SuperMap.RealEstate.SecurityDevice.UsbKey.UsbKey2000.lstrlenA(value);

            //将长度写入属性
            if (!this.WriteDevice(keyLength.ToString().PadRight(length, ' '), keyStart, ref keyLength))
            {
                // The header write failed, so the value is not written and the cursor stays where
                // it was.
                return false;
            }

            //将内容写入内容
            if (!this.WriteDevice(value, valueStart, ref valueStart))
            {
                return false;
            }

            // Example: Name "abc" with width 3 writes the header "3  " at StartIndex_Name, then
            // writes "abc" at the cursor, which moves forward by 3.
            return true;
        }


        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="keyStart">属性开始</param>
        /// <param name="keyLength">属性长度</param>
        /// <param name="valueStart">内容开始</param>
        private string ReadInfo(int keyStart, int keyLength, ref int valueStart)
        {
            //从设备获取值长度
            string valueLength = this.ReadDevice(keyStart, keyLength);

            int _valueLength = 0;
            // An empty or non-numeric header, as after a failed read, aborts the whole Read.
            if (!Int32.TryParse(valueLength, out _valueLength))
            {
                throw new Exception("位置控制标识应该为数字。");
            }

            //从设备获取正真的值
            string value = this.ReadDevice(valueStart, _valueLength);
            // Moves the cursor by the byte length of the trimmed value; a header of "3" reads
            // three bytes and moves the cursor by 3.
            valueStart += SuperMap.RealEstate.SecurityDevice.UsbKey.UsbKey2000.lstrlenA(value);
            //返回值
            return value;
        }
    }
}
