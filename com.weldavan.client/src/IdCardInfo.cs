namespace com.weldavan.client
{
    public class IdCardInfo
    {
        /// <summary>
        /// 证件类型，未知类为0，身份证为1，港澳通行证为2，台湾通行证为3
        /// </summary>
        public int IdCardType { get; set; }
        /// <summary>
        /// 姓名, 使用中文
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 性别, 使用中文
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 民族, 使用中文
        /// </summary>
        public string Folk { get; set; }
        /// <summary>
        /// 出生日期, 格式为: yyyyMMdd
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// 地址, 使用中文
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 身份证号码
        /// </summary>
        public string IdNum { get; set; }
        /// <summary>
        /// 签发机关, 使用中文
        /// </summary>
        public string Issue { get; set; }
        /// <summary>
        /// 身份证有效期, 格式为yyyyMMdd-yyyyMMdd, 如果是长期则格式为yyyyMMdd-FOREVER
        /// </summary>
        public string Period { get; set; }
        /// <summary>
        /// 身份正面证照片
        /// </summary>
        public byte[] Photo1 { get; set; }
        /// <summary>
        /// 身份证反面照片
        /// </summary>
        public byte[] Photo2 { get; set; }

        /// <summary>
        /// Leaves Photo1 and Photo2 out, so only the card text fields appear. Each field starts on
        /// a new line, e.g. "\nIdCardType=1\nName=…". A null field prints as nothing after "=".
        /// </summary>
        public override string ToString()
        {
            return "\nIdCardType=" + IdCardType +
                "\nName=" + Name +
                "\nSex=" + Sex +
                "\nFolk=" + Folk +
                "\nBirthday=" + Birthday +
                "\nAddress=" + Address +
                "\nIdNum=" + IdNum +
                "\nIssue=" + Issue +
                "\nPeriod=" + Period;
        }
    }
    /// <summary>
    /// CardInfo and ErrorMsg stay null unless assigned; nothing here links them to IsSuccess.
    /// </summary>
    public class IdCardScanResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMsg { get; set; }
        public IdCardInfo CardInfo { get; set; }
    }
}
