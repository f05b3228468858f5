namespace SuperMap.RealEstate.SecurityDevice
{
    /// <summary>
    /// 数字证书信息：各值的长度依次写在定宽的属性区，值写在 StartIndex 之后
    /// </summary>
    public class ClientSecurityDeviceObject
    {
        /// <summary>
        /// Offsets into the length area, so the widths follow from the gaps: Name 3, User 2, Key 4,
        /// Date 2, Url 3; values start at 14. Moving one start shifts every later field.
        /// </summary>
        public const int StartIndex_Name = 0;
        public const int StartIndex_User = 3;
        public const int StartIndex_Key = 5;
        public const int StartIndex_Date = 9;
        public const int StartIndex_Url = 11;
        public const int StartIndex = 14;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 互验码
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; }

        public string Url { get; set; }
    }
}
