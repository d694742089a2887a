/*
 * Keeps the client's secrets and cached state on the device. Short values go through
 * Xamarin.Essentials SecureStorage and come back as an empty string when absent. Structured data
 * is serialized to JSON, encrypted with a key fetched from that storage and written as a whole
 * file. Each save to ldata.dat or edata.dat reads the whole file, changes one field or entry and
 * rewrites it, so values saved by one method survive saves by another. The three init-config
 * sources (the cached file, the embedded resource and server JSON) all end in ApplyInitConfig,
 * which merges into GlobalData.Instance.InitConfig; only the server path also refreshes the cache
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace com.weldavan.client
{
    /// <summary>
    /// 本地安全存储：密钥和客户端标识放在设备的安全存储中；运行数据和手势密码放在 ldata.dat，
    /// 用本地数据密钥加密；页面保存的数据放在 edata.dat，用外部数据密钥加密；初始化配置缓存用
    /// GlobalData.InitFileKey 加密。所有加密文件都是 SecurityUtils 的格式（IV + 密文）。
    /// </summary>
    public class SecurityStoreUtils
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Names under which SecureStorage holds each value; renaming one makes previously saved
        /// values read back as empty strings.
        /// </summary>
        private const string ClientVersionKey = "clientVersion";
        private const string LocalDataKeyKey = "localDataKey";
        private const string ExternalDataKeyKey = "externalDataKey";
        private const string ClientIDKey = "clientId";

        /// <summary>
        /// Case-insensitive so camelCase or PascalCase keys both bind; it is used only for reading,
        /// and files are written with the serializer's default PascalCase names.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// ldata.dat 的内容
        /// </summary>
        private class LocalData
        {
            /// <summary>
            /// These property names are the JSON keys in ldata.dat; renaming one makes its saved
            /// value read back as null.
            /// </summary>
            public RuntimeData RuntimeDatas { get; set; }
            public string GesturePasswordToken { get; set; }
            public string GesturePasswordUserToken { get; set; }
        }

        public static Task<string> ReadClientVersion() => ReadSecureValue(ClientVersionKey);

        /// <summary>
        /// A null value is stored as an empty string, so the matching Read gives the same result as
        /// for a value never saved.
        /// </summary>
        public static Task SaveClientVersion(string value) => SecureStorage.SetAsync(ClientVersionKey, value ?? "");

        public static Task<string> ReadLocalDataKey() => ReadSecureValue(LocalDataKeyKey);

        public static Task SaveLocalDataKey(string value) => SecureStorage.SetAsync(LocalDataKeyKey, value ?? "");

        public static Task<string> ReadExternalDataKey() => ReadSecureValue(ExternalDataKeyKey);

        public static Task SaveExternalDataKey(string value) => SecureStorage.SetAsync(ExternalDataKeyKey, value ?? "");

        public static Task<string> ReadClientID() => ReadSecureValue(ClientIDKey);

        public static Task SaveClientID(string value) => SecureStorage.SetAsync(ClientIDKey, value ?? "");

        private static async Task<string> ReadSecureValue(string key)
        {
            // await binds tighter than ??, so a null from SecureStorage (key never set) becomes an
            // empty string.
            return await SecureStorage.GetAsync(key) ?? "";
        }

        private static string LocalDataFilePath => FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "ldata.dat");

        private static string ExternalDataFilePath => FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "edata.dat");

        /// <summary>
        /// 读取加密的 JSON 文件；文件不存在时返回 null
        /// </summary>
        private static async Task<T> ReadEncryptedJson<T>(string filepath, string key) where T : class
        {
            // An empty key is treated like a missing file, so reads before the key is saved give
            // null without attempting decryption; any exception from decryption or deserialization
            // reaches the caller.
            if (!File.Exists(filepath) || string.IsNullOrEmpty(key))
            {
                return null;
            }
            string json = await SecurityUtils.DecryptToString(key, File.ReadAllBytes(filepath));
            return JsonSerializer.Deserialize<T>(json, jsonOptions);
        }

        private static async Task WriteEncryptedJson<T>(string filepath, string key, T value)
        {
            using (var stream = new MemoryStream())
            {
                // The encrypted bytes are buffered in memory before FileUtils.SaveToFile runs, so
                // if Encrypt throws, the existing file is not touched.
                await SecurityUtils.Encrypt(key, JsonSerializer.Serialize(value), stream);
                await FileUtils.SaveToFile(filepath, stream.ToArray());
            }
        }

        private static async Task<LocalData> ReadLocalData()
        {
            // A missing file or key yields a fresh LocalData with every field null, which the Read
            // methods below turn into defaults.
            return await ReadEncryptedJson<LocalData>(LocalDataFilePath, await ReadLocalDataKey()) ?? new LocalData();
        }

        private static async Task UpdateLocalData(Action<LocalData> change)
        {
            // Fields that change does not touch are written back as read, so for example
            // SaveGesturePasswordToken keeps the saved RuntimeDatas.
            var data = await ReadLocalData();
            change(data);
            await WriteEncryptedJson(LocalDataFilePath, await ReadLocalDataKey(), data);
        }

        /// <summary>
        /// 读取运行数据到 GlobalData.Instance.RuntimeDatas；没有保存过时保持默认值
        /// </summary>
        public static async Task ReadRuntimeData()
        {
            var data = await ReadLocalData();
            // Null means nothing was saved, so the in-memory default stays rather than being
            // replaced by null.
            if (data.RuntimeDatas != null)
            {
                GlobalData.Instance.RuntimeDatas = data.RuntimeDatas;
            }
        }

        public static Task SaveRuntimeData()
        {
            // Captures GlobalData's current RuntimeDatas reference; its contents are serialized
            // only when UpdateLocalData writes the file.
            return UpdateLocalData(data => data.RuntimeDatas = GlobalData.Instance.RuntimeDatas);
        }

        public static async Task<string> ReadGesturePasswordToken()
        {
            return (await ReadLocalData()).GesturePasswordToken ?? "";
        }

        public static Task SaveGesturePasswordToken(string token)
        {
            return UpdateLocalData(data => data.GesturePasswordToken = token);
        }

        public static async Task<string> ReadGesturePasswordUserToken()
        {
            return (await ReadLocalData()).GesturePasswordUserToken ?? "";
        }

        public static Task SaveGesturePasswordUserToken(string token)
        {
            return UpdateLocalData(data => data.GesturePasswordUserToken = token);
        }

        /// <summary>
        /// 页面数据：Name 为时间戳，Value 为数据值；没有保存过时两者都为空
        /// </summary>
        public static async Task<NameValue> ReadExternalData(string key)
        {
            // The whole edata.dat map is decrypted on every read; lookups use the dictionary's
            // default ordinal, case-sensitive comparison.
            var datas = await ReadEncryptedJson<Dictionary<string, NameValue>>(ExternalDataFilePath, await ReadExternalDataKey());
            NameValue value;
            if (datas != null && datas.TryGetValue(key, out value))
            {
                return value;
            }
            return new NameValue("", "");
        }

        public static async Task SaveExternalData(string key, string value, string timestamp)
        {
            string dataKey = await ReadExternalDataKey();
            var datas = await ReadEncryptedJson<Dictionary<string, NameValue>>(ExternalDataFilePath, dataKey) ?? new Dictionary<string, NameValue>();
            // Replaces any earlier entry under the same key; every other entry is written back
            // unchanged.
            datas[key] = new NameValue(timestamp, value);
            await WriteEncryptedJson(ExternalDataFilePath, dataKey, datas);
        }

        /// <summary>
        /// 用外部数据密钥加密保存文件
        /// </summary>
        public static async Task SaveToFile(string filepath, byte[] content)
        {
            using (var stream = new MemoryStream())
            {
                // Raw bytes are encrypted with the same external data key as edata.dat, so
                // ReadFromFile decrypts with whatever key is saved at read time; if
                // SaveExternalDataKey changes that key in between, decryption uses the new key.
                await SecurityUtils.Encrypt(await ReadExternalDataKey(), content, stream);
                await FileUtils.SaveToFile(filepath, stream.ToArray());
            }
        }

        /// <summary>
        /// 读取 SaveToFile 保存的文件；文件不存在或无法解密时返回 null
        /// </summary>
        public static async Task<byte[]> ReadFromFile(string filepath)
        {
            var content = await FileUtils.ReadFromFile(filepath);
            if (content == null)
            {
                return null;
            }
            return await SecurityUtils.Decrypt(await ReadExternalDataKey(), content);
        }

        /// <summary>
        /// 读取本地缓存的初始化配置，成功时返回 true
        /// </summary>
        public static async Task<bool> LoadLocalInitFile()
        {
            try
            {
                // Any exception while reading, decrypting or parsing is logged and reported as
                // false, so the caller can fall back to LoadInitRes, as Program.ApplyClientConfig
                // does.
                var config = await ReadEncryptedJson<ClientConfigQueryResponse>(FileUtils.GetInitCacheFilePath(), GlobalData.InitFileKey);
                if (config == null)
                {
                    return false;
                }
                ApplyInitConfig(config);
                return true;
            }
            catch (Exception e)
            {
                logger.Error(e, "load init cache error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 使用程序自带的初始化配置
        /// </summary>
        public static async Task LoadInitRes()
        {
            // The name must match the embedded resource exactly; if it is absent,
            // GetManifestResourceStream returns null and the StreamReader constructor throws.
            using (var stream = typeof(SecurityStoreUtils).Assembly.GetManifestResourceStream("initconfig.json"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                ApplyInitConfig(JsonSerializer.Deserialize<ClientConfigQueryResponse>(await reader.ReadToEndAsync(), jsonOptions));
            }
        }

        /// <summary>
        /// 应用服务器返回的配置，并写入本地缓存
        /// </summary>
        public static async Task UpdateInitFile(string json)
        {
            // The config is applied before it is cached, so the app runs with the new values even
            // if the cache write fails; malformed JSON throws before either step.
            var config = JsonSerializer.Deserialize<ClientConfigQueryResponse>(json, jsonOptions);
            ApplyInitConfig(config);
            await WriteEncryptedJson(FileUtils.GetInitCacheFilePath(), GlobalData.InitFileKey, config);
        }

        private static void ApplyInitConfig(ClientConfigQueryResponse config)
        {
            // Reuses the existing SystemInitConfig, so any other members it has keep their values;
            // missing lists become empty lists, while OpenPageConfig is copied even when null.
            var initConfig = GlobalData.Instance.InitConfig ?? new SystemInitConfig();
            initConfig.BaseConfig = config.BaseConfig ?? new List<NameValue>();
            initConfig.ToolBarConfigList = config.ToolBarConfigList ?? new List<ClientToolBarView>();
            initConfig.OpenPageConfig = config.OpenPageConfig;
            GlobalData.Instance.InitConfig = initConfig;
        }

        /// <summary>
        /// Expects complete gzip data and holds the whole decompressed output in memory; disposing
        /// the GZipStream also disposes the inner MemoryStream.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
