/*
 * Keeps the client's process-wide runtime state in one eagerly created singleton: the active
 * RuntimeEnvironment, named encryption and signing keys, a list of server URL prefixes,
 * server-supplied init config, and key/value data bound to the current session cookie. Assigning
 * Environment refills both key tables with the platform's defaults, so it must happen before
 * GetEncKey or GetSignKey can return anything but "". PageUrlPrefix reads InitConfig first and
 * falls back to Environment, so both must be set before it is used. Every session read or write
 * first checks the session cookie's value and wipes the session data when that value has changed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace com.weldavan.client
{
    public class GlobalData
    {

        /// <summary>
        /// Reserved key inside sessionDatas that records which cookie value the stored entries
        /// belong to. A SetSessionData call with this same key would overwrite that record, and the
        /// next call would then see a mismatch and clear everything.
        /// </summary>
        private const String SESSION_ID = "tYWDnc3RQKTsMBd8dcDDg..Z";

        private RuntimeEnvironment _environment;
        /// <summary>
        /// Created during type initialization, so the private constructor runs once; Environment
        /// stays null until a caller assigns it.
        /// </summary>
        private static GlobalData _instance = new GlobalData();
        public const int SERVER_CALL_TIMEOUT = 60;

        public const String APP_URL = "https://itunes.apple.com/us/app/APP_STORE_ID";

        public String MemoryDataSecurityKey { get; set; }
        public RuntimeData RuntimeDatas { get; set; }

        /// <summary>
        /// Same scheme text that starts one ServerUrlPrefix entry for each recognised environment
        /// in RuntimeEnvironment.GetInstance.
        /// </summary>
        public const String GUOMI_PREFIX = "guomi://";

        public const String InitFileKey = "DCo8SEMfmNyC4WkBTALhI5z7FtXAGqLjHp7zkV/uyx0=";

        /// <summary>
        /// Gate for all session data: while this is null, SetSessionData returns false and
        /// GetSessionData returns "".
        /// </summary>
        public Cookie LastJSessionCookie = null;
        public Dictionary<String, String> RuntimeEncKeys { get; set; }
        public Dictionary<String, String> RuntimeSignKeys { get; set; }
        public List<ServerPrefixData> RuntimeServerUrlPrefixs { get; set; }
        public String CurrentServerUrlPrefix { get; set; }

        public String UpdateState { get; set; }
        public String UpdateDesc { get; set; }
        public String UpdateUrl { get; set; }
        public List<Cookie> LastSessionCookies { get; set; }

        /// <summary>
        /// Holds the session entries plus the SESSION_ID marker; CheckSessionValid empties it when
        /// the cookie value no longer matches the marker.
        /// </summary>
        private Dictionary<String, String> sessionDatas { get; set; }
        public bool SupportImssdk { get; set; }
        public String ImssdkSignIdKey { get; set; }

        /// <summary>
        /// 系统配置信息
        /// </summary>
        public SystemInitConfig InitConfig { get; set; }

        /// <summary>
        /// 就绪标志
        /// </summary>
        public Boolean SystemReady { get; set; }
        /// <summary>
        /// APP是否已经调用过systeminit
        /// </summary>
        public bool InitFinished { get; set; }

        public Int64 LastScreenShotTime { get; set; }

        public String AppLinkUrl { get; set; }

        public bool AllowLog { get; set; }

        public const String PrivacyProtocolUrl = "/privacy-agreement/index.html";

        public const String ClientVerifyUrl = "/app/clientVersionCheck.do";

        public const String ClientConfigQueryUrl = "/app/queryClientConfig.do";

        public const String ClientInfoUploadUrl = "/app/recordClientInfo.do";

        public const String IndexUrl = "/h/Home.do";

        public String PageUrlPrefix
        {
            get
            {
                if (!String.IsNullOrEmpty(InitConfig.ServerUrlPrefix))
                {
                    if (InitConfig.ServerUrlPrefix.EndsWith("/"))
                    {
                        return InitConfig.ServerUrlPrefix.Substring(0, InitConfig.ServerUrlPrefix.Length - 1);
                    }
                    return InitConfig.ServerUrlPrefix;
                }
                return Environment.EnvPageUrlPrefix;
            }
        }

        /// <summary>
        /// 是否为本应用的页面：以 PageUrlPrefix 开头，且前缀之后是路径、查询、锚点或结尾
        /// </summary>
        public bool IsPageUrl(String url)
        {
            String prefix = PageUrlPrefix;
            return url.StartsWith(prefix, StringComparison.Ordinal)
                && (url.Length == prefix.Length || "/?#".IndexOf(url[prefix.Length]) >= 0);
        }

        /// <summary>
        /// The collections are created here so the add, query and clear methods never meet null;
        /// the key tables stay empty until Environment is assigned.
        /// </summary>
        private GlobalData()
        {
            RuntimeDatas = new RuntimeData();
            RuntimeEncKeys = new Dictionary<string, string>();
            RuntimeSignKeys = new Dictionary<string, string>();
            RuntimeServerUrlPrefixs = new List<ServerPrefixData>();
            sessionDatas = new Dictionary<string, string>();

            AllowLog = false;
        }

        public const String ClientScheme = "jalmeraapp://";

        public void RuntimeServerUrlsClear()
        {
            RuntimeServerUrlPrefixs.Clear();
        }
        /// <summary>
        /// Duplicates are detected by Url only. Adding the same URL under a new name is ignored.
        /// Adding a known name with a new URL creates a second entry, which RuntimeServerUrlsQuery
        /// never reaches because it returns the first match. ServerPrefixData takes url before
        /// name.
        /// </summary>
        public void RuntimeServerUrlsAdd(String name, String url)
        {
            bool exists = false;
            foreach (ServerPrefixData temp in RuntimeServerUrlPrefixs)
            {
                if (temp.Url == url)
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                RuntimeServerUrlPrefixs.Add(new ServerPrefixData(url, name));
            }
        }

        /// <summary>
        /// Linear search in insertion order; returns the first entry with this name, or null.
        /// </summary>
        public ServerPrefixData RuntimeServerUrlsQuery(String name)
        {
            foreach (ServerPrefixData temp in RuntimeServerUrlPrefixs)
            {
                if (temp.Name == name)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry, in insertion order, whose name differs from exceptName and
        /// whose IsError flag is false; returns null when every entry is excluded or the list is
        /// empty.
        /// </summary>
        public ServerPrefixData RuntimeServerUrlsQueryMore(String exceptName)
        {
            foreach (ServerPrefixData temp in RuntimeServerUrlPrefixs)
            {
                if (temp.Name != exceptName && !temp.IsError)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears before adding because Dictionary.Add throws on a duplicate key. Both tables end
        /// up with exactly one entry under the same name from GetDefaultEncKeyIndex, so the default
        /// signing key is looked up by the encryption key index. On Android and iOS this reads
        /// Environment.
        /// </summary>
        public void ResetDefaultKeys()
        {
            RuntimeEncKeys.Clear();
            RuntimeSignKeys.Clear();
            RuntimeEncKeys.Add(GetDefaultEncKeyIndex(), GetDefaultEncKeyValue());
            RuntimeSignKeys.Add(GetDefaultEncKeyIndex(), GetDefaultSignKey());
        }

        public static GlobalData Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns "" rather than null for an unknown name, so callers cannot tell a missing key
        /// from an empty one; a null name throws from ContainsKey.
        /// </summary>
        public String GetSignKey(String signKeyName)
        {
            if (RuntimeSignKeys.ContainsKey(signKeyName))
            {
                return RuntimeSignKeys[signKeyName];
            }
            return "";
        }

        public String GetEncKey(String encKeyName)
        {
            if (RuntimeEncKeys.ContainsKey(encKeyName))
            {
                return RuntimeEncKeys[encKeyName];
            }
            return "";
        }

        /// <summary>
        /// Compares the current cookie value with the one stored under SESSION_ID. Example: stored
        /// "A" and cookie now "B", so the dictionary is cleared and "B" is recorded; with no marker
        /// yet, the value is recorded the same way. With a null cookie nothing changes, so entries
        /// survive and reappear if a cookie with the matching value returns.
        /// </summary>
        private void CheckSessionValid()
        {
            bool isFresh = false;
            if (LastJSessionCookie != null)
            {
                String sessionValue = LastJSessionCookie.Value;
                if (sessionDatas.ContainsKey(SESSION_ID))
                {
                    if (sessionValue != sessionDatas[SESSION_ID])
                    {
                        isFresh = true;
                    }
                }
                else
                {
                    isFresh = true;
                }

                if (isFresh)
                {
                    sessionDatas.Clear();
                    sessionDatas.Add(SESSION_ID, sessionValue);
                }
            }
        }

        public bool SetSessionData(String key, String value)
        {
            CheckSessionValid();
            if (LastJSessionCookie != null)
            {
                // Remove then Add replaces an existing value instead of throwing on the duplicate
                // key.
                if (sessionDatas.ContainsKey(key))
                {
                    sessionDatas.Remove(key);
                }
                sessionDatas.Add(key, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing key and a missing cookie both yield "", the same result as a stored empty
        /// value.
        /// </summary>
        public String GetSessionData(String key)
        {
            CheckSessionValid();
            if (LastJSessionCookie != null)
            {
                if (sessionDatas.ContainsKey(key))
                {
                    return sessionDatas[key];
                }
            }
            return "";
        }

        public String ClientSign { get; internal set; }
        public String ClientId { get; set; }

        /// <summary>
        /// The setter discards all keys, including any added at runtime, and installs the platform
        /// defaults from the new environment. On Android or iOS, assigning null makes
        /// ResetDefaultKeys throw.
        /// </summary>
        public RuntimeEnvironment Environment
        {
            get
            {
                return _environment;
            }
            set
            {
                _environment = value;
                ResetDefaultKeys();
            }
        }

        /// <summary>
        /// Maps the platform to "4" for Android, "3" for iOS and "" for any other.
        /// </summary>
        public String GetTeltevanClientType()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return "4";
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return "3";
            }
            return "";
        }

        /// <summary>
        /// Word form of the platform: "android", "iphone", or "other" for any other platform.
        /// </summary>
        public String GetClientType()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return "android";
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return "iphone";
            }
            return "other";
        }

        /// <summary>
        /// On platforms other than Android and iOS, the literal "other" is returned and becomes the
        /// stored default key in ResetDefaultKeys.
        /// </summary>
        public String GetDefaultEncKeyValue()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return Environment.AndroidEncKeyValue;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return Environment.IosEncKeyValue;
            }

            return "other";
        }

        public String GetDefaultEncKeyIndex()
        {
#pragma warning disable CA1416 // 验证平台兼容性
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return "V1SQqJyRpicz_H7vypyrQ..0";
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return "V1SQqJyRpicz_H7vypyrQ..0";
            }
            return "other";
#pragma warning restore CA1416 // 验证平台兼容性
        }

        /// <summary>
        /// Mirrors GetDefaultEncKeyValue, choosing the platform's signing key from Environment and
        /// falling back to "other".
        /// </summary>
        public String GetDefaultSignKey()
        {
#pragma warning disable CA1416
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                return Environment.AndroidSignKeyValue;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return Environment.IosSignKeyValue;
            }
            return "other";
#pragma warning restore CA1416 // 验证平台兼容性
        }

        /// <summary>
        /// Reads the app's version string through Xamarin.Essentials AppInfo.
        /// </summary>
        public String GetClientVersion()
        {
            return AppInfo.VersionString;
        }
    }


    /// <summary>
    /// Plain holder created by GlobalData's constructor; GlobalData itself never reads or writes
    /// these properties.
    /// </summary>
    public class RuntimeData
    {
        public String ClientVersion { get; set; }
        public int AgreenmentVersion { get; set; }
    }
}
