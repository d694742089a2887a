/*
 * Data shapes exchanged with the server and passed around inside the client. They include request
 * and response envelopes that carry compression, encryption and signature parameters alongside the
 * data, init-config and toolbar settings, server prefix entries, version-check results, and
 * ID-card scan results. Beyond constructors and ScanIdCardInfo.ToString, the only logic is in
 * SystemInitConfig, where assigning BaseConfig immediately copies recognised name/value pairs into
 * typed properties. GlobalData.RuntimeServerUrlsQueryMore filters on ServerPrefixData.IsError, and
 * GlobalData.PageUrlPrefix prefers SystemInitConfig.ServerUrlPrefix.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace com.weldavan.client
{
    /// <summary>
    /// Every field is a string, flags included, and nothing here interprets their values;
    /// shareInfoView starts null.
    /// </summary>
    public class ClientToolBarView
    {
        public String id { get; set; }
        public String pageTitle { get; set; }
        public String pageType { get; set; }
        public String pageUrl { get; set; }
        public String colorCode { get; set; }
        public String showFlag { get; set; }
        public String showBack { get; set; }
        public ShareInfoView shareInfoView { get; set; }
    }

    public class ShareInfoView
    {
        public String title { get; set; }
        public String summary { get; set; }
        public String url { get; set; }
        public String img { get; set; }
        public String icon { get; set; }
        public String icon_url { get; set; }

    }

    /// <summary>
    /// The parameterless constructor allows object initializers and any serializer that requires
    /// one. The two-argument form takes the name first, the opposite order from ServerPrefixData.
    /// </summary>
    public class NameValue
    {
        public String Name { get; set; }
        public String Value { get; set; }

        public NameValue()
        {

        }

        public NameValue(String Name, String Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }

    /// <summary>
    /// The constructor takes url before name. IsError starts false;
    /// GlobalData.RuntimeServerUrlsQueryMore skips entries where it has been set to true.
    /// </summary>
    public class ServerPrefixData
    {
        public String Url { get; set; }
        public String Name { get; set; }
        public bool IsError { get; set; }

        public ServerPrefixData(String url, String name)
        {
            this.Url = url;
            this.Name = name;
            this.IsError = false;
        }
    }

    public class AdPageConfig
    {
        public String ImgUrl { get; set; }
        public String JumpUrl { get; set; }
        public int WaitTime { get; set; }
    }

    public class SystemInitConfig
    {
        /// <summary>
        /// Public field that bypasses the BaseConfig setter. Writing it directly does not run
        /// RefreshValue, so the typed properties keep their old values.
        /// </summary>
        public List<NameValue> baseConfig;
        public List<ClientToolBarView> ToolBarConfigList { get; set; }
        public AdPageConfig OpenPageConfig { get; set; }

        public List<NameValue> BaseConfig
        {
            get
            {
                return baseConfig;
            }
            set
            {
                // The list is stored first because RefreshValue reads the field, not the value
                // passed in.
                baseConfig = value;
                RefreshValue();
            }
        }

        /// <summary>
        /// Walks the entries in order, matching names case-insensitively under the current culture.
        /// Later duplicates overwrite earlier ones, unknown names and null entries are ignored, and
        /// properties whose names are absent keep their previous values. A null or non-numeric
        /// AgreenmentVersion value makes int.Parse throw out of the setter, leaving the field
        /// assigned and the later entries unprocessed.
        /// </summary>
        public void RefreshValue()
        {
            if (baseConfig != null)
            {
                foreach (NameValue nameValue in baseConfig)
                {
                    if (nameValue != null)
                    {
                        if ("AgreenmentVersion".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            AgreenmentVersion = int.Parse(nameValue.Value);
                        }
                        else if ("ClientScheme".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase)
                            || "ServerUrlPrefix".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase)
                            || "IndexUrl".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase)
                            || "PrivacyProtocolUrl".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase)
                            || "ServerState".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase)
                            || "ServerStateDesc".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            //都已经注释掉，不需要处理
                        }
                        else if ("NeedTransferUrl".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Only the exact text "1" gives true; "true", " 1" or null give false.
                            this.NeedTransferUrl = "1".Equals(nameValue.Value);
                        }
                        else if ("TransferUrl".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.TransferUrl = nameValue.Value;
                        }
                        else if ("NeedSystemLoadUrl".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Example: "a,,b" gives ["a", "b"]. Pieces are not trimmed, so "a, b"
                            // gives "a" and " b". A null value throws.
                            this.NeedSystemLoadUrls = nameValue.Value.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if ("ServerUrlList".Equals(nameValue.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Kept as the raw string; no splitting happens here.
                            ServerUrlList = nameValue.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否需要进行url转发
        /// </summary>
        public bool NeedTransferUrl { get; set; }

        public String TransferUrl { get; set; }

        public int AgreenmentVersion { get; set; }

        public String ServerUrlList { get; set; }

        /// <summary>
        /// Read by GlobalData.PageUrlPrefix, which removes one trailing slash and falls back to the
        /// environment prefix when this is null or empty.
        /// </summary>
        public String ServerUrlPrefix { get; set; }

        public String[] NeedSystemLoadUrls { get; set; }

        public SystemInitConfigUrl Urls { get; set; }

        public String ClientApp { get; set; }

        /// <summary>
        /// Only ToolBarConfigList is created. OpenPageConfig, Urls, NeedSystemLoadUrls and the
        /// string properties stay null, and the bool and int start at false and 0.
        /// </summary>
        public SystemInitConfig()
        {
            ToolBarConfigList = new List<ClientToolBarView>();
        }

    }

    /// <summary>
    /// Plain field-backed properties with no checks or conversions.
    /// </summary>
    public class SystemInitConfigUrl
    {
        private String prefix;
        private String home;
        private String login;
        private String appCheck;
        private String logout;
        private String track;
        private String pushHost;

        public String Prefix { get => prefix; set => prefix = value; }
        public String Home { get => home; set => home = value; }
        public String Login { get => login; set => login = value; }
        public String AppCheck { get => appCheck; set => appCheck = value; }
        public String Logout { get => logout; set => logout = value; }
        public String Track { get => track; set => track = value; }
        public String PushHost { get => pushHost; set => pushHost = value; }

    }

    /// <summary>
    /// Carries the same three collections as SystemInitConfig, without the parsing that
    /// SystemInitConfig's BaseConfig setter performs.
    /// </summary>
    public class ClientConfigQueryResponse
    {
        public List<NameValue> BaseConfig { get; set; }
        public List<ClientToolBarView> ToolBarConfigList { get; set; }
        public AdPageConfig OpenPageConfig { get; set; }
    }

    /// <summary>
    /// SecretName with SecretValue, and SignName with SignValue, each pair a key name with its
    /// value, the same shape as the entries in GlobalData's RuntimeEncKeys and RuntimeSignKeys.
    /// </summary>
    public class ClientVersionCheckResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 错误原因
        /// </summary>
        public String Msg { get; set; }
        /// <summary>
        /// 密钥标识
        /// </summary>
        public String SecretName { get; set; }
        /// <summary>
        /// 校验密钥
        /// </summary>
        public String SecretValue { get; set; }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public String SignName { get; set; }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public String SignValue { get; set; }
        /// <summary>
        /// 升级状态
        /// </summary>
        public String UpdateStatu { get; set; }
        /// <summary>
        /// 升级描述
        /// </summary>
        public String UpdateDesc { get; set; }
        /// <summary>
        /// 升级地址
        /// </summary>
        public String UpgradeUrl { get; set; }
        /// <summary>
        /// 渠道信息
        /// </summary>
        public List<NameValue> ChannelList { get; set; }
    }

    /// <summary>
    /// Besides the payload in Data, each request names its compression, encryption and signing
    /// methods and parameters, plus client type and version.
    /// </summary>
    public class ServerRequest
    {

        public bool IsGuomiServer { get; set; }
        /// <summary>
        /// 请求KEY
        /// </summary>
        public String Url { get; set; }
        /// <summary>
        /// 唯一标识
        /// </summary>
        public String RequestId { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public String Timestamp { get; set; }
        /// <summary>
        /// 实际的数据
        /// </summary>
        public String Data { get; set; }

        /// <summary>
        /// 数据压缩
        /// </summary>
        public String ZipFlag { get; set; }
        /// <summary>
        /// 加密方式
        /// </summary>
        public String EncryptMethod { get; set; }
        /// <summary>
        /// 加密秘钥
        /// </summary>
        public String EncryptParam { get; set; }
        /// <summary>
        /// 签名方式
        /// </summary>
        public String SignMethod { get; set; }
        /// <summary>
        /// 签名秘钥
        /// </summary>
        public String SignParam { get; set; }
        /// <summary>
        /// 安全签名
        /// </summary>
        public String SafeSignParam { get; set; }


        public String ClientType { get; set; }
        /// <summary>
        /// 客户端版本
        /// </summary>
        public String ClientVersion { get; set; }
        /// <summary>
        /// Starts null rather than empty.
        /// </summary>
        public List<String> Files { get; set; }
    }

    /// <summary>
    /// Mirrors the request's compression, encryption and signing fields and adds Code and Msg.
    /// ReturnCookies uses System.Net.Cookie, the same type as GlobalData.LastJSessionCookie and
    /// LastSessionCookies.
    /// </summary>
    public class ServerResponse
    {
        /// <summary>
        /// 错误
        /// </summary>
        public String Code { get; set; }
        /// <summary>
        /// 提示消息
        /// </summary>
        public String Msg { get; set; }
        /// <summary>
        /// 请求唯一标识
        /// </summary>
        public String RequestId { get; set; }
        /// <summary>
        /// 服务器时间
        /// </summary>
        public String Timestamp { get; set; }
        /// <summary>
        /// 响应数据
        /// </summary>
        public String Data { get; set; }
        /// <summary>
        /// 压缩方式
        /// </summary>
        public String ZipFlag { get; set; }
        public String EncryptMethod { get; set; }
        public String EncryptParam { get; set; }
        public String SignMethod { get; set; }
        public String SignParam { get; set; }
        /// <summary>
        /// 返回的Cookie
        /// </summary>
        public List<Cookie> ReturnCookies { get; set; }
    }


    /// <summary>
    /// The constructor sets Cancel to false, so an event is not cancelled unless something sets it.
    /// </summary>
    public class BackKeyDownEvent
    {
        public BackKeyDownEvent()
        {
            Cancel = false;
        }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Has no members, so an instance carries no data beyond its type.
    /// </summary>
    public class NotificationEvent
    {
    }

    public class ScanIdCardInfo
    {
        /// <summary>
        /// 卡片类型枚举值：1-中华人民共和国居民身份证，2-港澳居民来往内地通行证，3-台湾居民来往大陆通行证，4-中华人民共和国海外永久居留身份证，5-外交部签发的《中华人民共和国驻外外交人员证》，6-外交部签发的《中华人民共和国驻外领事官员证》，7-外国人永久居留证
        /// </summary>
        public int IdCardType { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1时，name表示姓。当 idCardType 取值为 2,3,4,7时，name表示除姓外的其他姓名。当 idCardType 取值为 5,6时，name表示声调。
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1，2，3时，sex表示性别。当 idCardType 取值为 4,7时，sex表示姓。
        /// </summary>
        public String Sex { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1，2，3时，sex表示民族。当 idCardType 取值为 4,7时，sex表示性别。
        /// </summary>
        public String Folk { get; set; }
        /// <summary>
        /// 格式为：yyyyMMdd
        /// </summary>
        public String Birthday { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1/4/7时，为现住址
        /// </summary>
        public String Address { get; set; }
        /// <summary>
        /// 证件号码。当 idCardType 取值为 1时，idNum长度为18或15。当 idCardType 取值为 2,3,4,6,7时，idNum长度约为8或9或10。当 idCardType 取值为 5时，idNum长度为13。
        /// </summary>
        public String IdNum { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1/4/7时，为签发机关
        /// </summary>
        public String Issue { get; set; }
        /// <summary>
        /// 当 idCardType 取值为 1/4/7时，为有效期。格式为：yyyyMMdd-yyyyMMdd
        /// </summary>
        public String Period { get; set; }
        /// <summary>
        /// 照片1的文件路径
        /// </summary>
        public String Photo1Path { get; set; }
        /// <summary>
        /// 照片2的文件路径
        /// </summary>
        public String Photo2Path { get; set; }
        /// <summary>
        /// Each property goes on its own line as Name=value, and the text starts with a newline;
        /// null strings print as nothing after '='. Example: IdCardType 1 and Name null give
        /// "\nIdCardType=1\nName=", followed by the remaining lines.
        /// </summary>
        public override String ToString()
        {
            return "\nIdCardType=" + this.IdCardType
                + "\nName=" + this.Name
                + "\nSex=" + this.Sex
                + "\nFolk=" + this.Folk
                + "\nBirthday=" + this.Birthday
                + "\nAddress=" + this.Address
                + "\nIdNum=" + this.IdNum
                + "\nIssue=" + this.Issue
                + "\nPeriod=" + this.Period
                + "\nPhoto1Path=" + this.Photo1Path
                + "\nPhoto2Path=" + this.Photo2Path;
        }
    }

    /// <summary>
    /// Carries a success flag, an error message and the scanned fields; nothing here ties whether
    /// CardInfo is set to IsSuccess.
    /// </summary>
    public class ScanIdCardResult
    {
        public bool IsSuccess { get; set; }
        public String ErrorMsg { get; set; }
        public ScanIdCardInfo CardInfo { get; set; }
    }
}
