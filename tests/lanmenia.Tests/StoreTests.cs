/*
 * Tests of the encrypted store and the crypto helpers run in one non-parallel collection. Its
 * static setup points HOME and XDG_DATA_HOME at a fresh temporary folder, so LocalApplicationData
 * paths resolve inside it. The store tests save values, clear the in-memory GlobalData copies and
 * read back from disk, so each assertion reflects what was persisted.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using com.weldavan.client;
using Xunit;

namespace lanmenia.Tests
{
    /// <summary>
    /// lanmenia in this process on the device build of Xamarin.Essentials, with the phone's
    /// storage in a fresh folder.
    /// </summary>
    [CollectionDefinition("device", DisableParallelization = true)]
    public class DeviceCollection
    {
        /// <summary>
        /// Runs once, before the class is first used. On .NET under Linux, LocalApplicationData
        /// comes from XDG_DATA_HOME, so that folder is created here up front.
        /// </summary>
        static DeviceCollection()
        {
            string home = Directory.CreateTempSubdirectory("device").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
        }

        /// <summary>
        /// Has no body; calling it is enough to make the static constructor run before a test
        /// touches storage.
        /// </summary>
        public static void Use()
        {
        }
    }

    [Collection("device")]
    public class SecurityStoreUtilsTests
    {
        public SecurityStoreUtilsTests()
        {
            DeviceCollection.Use();
        }

        /// <summary>
        /// Stores a fresh random key for local data and another for external data. The tests that
        /// write encrypted data call this first.
        /// </summary>
        private static async Task NewKeys()
        {
            await SecurityStoreUtils.SaveLocalDataKey(SecurityUtils.GenerateKey());
            await SecurityStoreUtils.SaveExternalDataKey(SecurityUtils.GenerateKey());
        }

        [Fact]
        public async Task ValuesWrittenAreReadBackAndMissingOnesAreEmpty()
        {
            // File.Delete ignores a missing file, so these lines clear any store left by another
            // test without failing.
            File.Delete(FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "ldata.dat"));
            File.Delete(FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "edata.dat"));
            await NewKeys();
            // A missing gesture token and an unknown external key both read back as empty rather
            // than null.
            Assert.Equal("", await SecurityStoreUtils.ReadGesturePasswordToken());
            Assert.Equal("", (await SecurityStoreUtils.ReadExternalData("never")).Value);

            await SecurityStoreUtils.SaveClientID("client-1");
            await SecurityStoreUtils.SaveGesturePasswordToken("token-1");
            await SecurityStoreUtils.SaveGesturePasswordUserToken("user-1");
            GlobalData.Instance.RuntimeDatas = new RuntimeData { AgreenmentVersion = 3, ClientVersion = "9" };
            await SecurityStoreUtils.SaveRuntimeData();
            await SecurityStoreUtils.SaveExternalData("k", "v", "123");
            // Replacing RuntimeDatas means the value checked below can only come from the saved
            // file.
            GlobalData.Instance.RuntimeDatas = new RuntimeData();

            await SecurityStoreUtils.ReadRuntimeData();
            Assert.Equal(3, GlobalData.Instance.RuntimeDatas.AgreenmentVersion);
            Assert.Equal("client-1", await SecurityStoreUtils.ReadClientID());
            Assert.Equal("token-1", await SecurityStoreUtils.ReadGesturePasswordToken());
            Assert.Equal("user-1", await SecurityStoreUtils.ReadGesturePasswordUserToken());
            var data = await SecurityStoreUtils.ReadExternalData("k");
            Assert.Equal("v", data.Value);
            Assert.Equal("123", data.Name);
            // The local store file must not hold the token as plain text.
            Assert.DoesNotContain("token-1", File.ReadAllText(FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "ldata.dat")));
        }

        [Fact]
        public async Task InitConfigCacheRoundTripAppliesBaseConfig()
        {
            File.Delete(FileUtils.GetInitCacheFilePath());
            // With no cache file and InitConfig cleared, loading reports false, and LoadInitRes
            // then supplies a config whose agreement version is 1.
            GlobalData.Instance.InitConfig = null;
            Assert.False(await SecurityStoreUtils.LoadLocalInitFile());
            await SecurityStoreUtils.LoadInitRes();
            Assert.Equal(1, GlobalData.Instance.InitConfig.AgreenmentVersion);

            // BaseConfig is a list of name/value pairs. The string "7" under agreenmentversion
            // must surface as the integer 7, and ServerUrlList keeps its comma-separated text.
            await SecurityStoreUtils.UpdateInitFile("{\"BaseConfig\":[{\"Name\":\"agreenmentversion\",\"Value\":\"7\"},{\"Name\":\"ServerUrlList\",\"Value\":\"http://a,http://b\"}],"
                + "\"ToolBarConfigList\":[{\"pageTitle\":\"t\",\"pageUrl\":\"https://x/\"}],\"OpenPageConfig\":{\"ImgUrl\":\"/ad.png\"}}");
            // Cleared again so the values checked next come from the cache file written above.
            GlobalData.Instance.InitConfig = null;
            Assert.True(await SecurityStoreUtils.LoadLocalInitFile());
            var config = GlobalData.Instance.InitConfig;
            Assert.Equal(7, config.AgreenmentVersion);
            Assert.Equal("http://a,http://b", config.ServerUrlList);
            Assert.Equal("t", config.ToolBarConfigList[0].pageTitle);
            Assert.Equal("/ad.png", config.OpenPageConfig.ImgUrl);
        }

        [Fact]
        public async Task SaveToFileIsEncryptedWithTheExternalDataKey()
        {
            await NewKeys();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            byte[] content = Encoding.UTF8.GetBytes("photo bytes");
            await SecurityStoreUtils.SaveToFile(path, content);
            // The bytes on disk differ from the input, and decrypting them with the stored
            // external data key gives the input back.
            Assert.NotEqual(content, File.ReadAllBytes(path));
            Assert.Equal(content, await SecurityUtils.Decrypt(await SecurityStoreUtils.ReadExternalDataKey(), File.ReadAllBytes(path)));
            Assert.Equal(content, await SecurityStoreUtils.ReadFromFile(path));
            Assert.Equal(content, SecurityStoreUtils.Decompress(Gzip(content)));
        }

        /// <summary>
        /// The inner using must close the gzip stream so its final block is written before ToArray.
        /// ToArray still works on the MemoryStream after the gzip stream has closed it.
        /// </summary>
        private static byte[] Gzip(byte[] content)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
                {
                    gzip.Write(content, 0, content.Length);
                }
                return output.ToArray();
            }
        }
    }

    [Collection("device")]
    public class CryptoTests
    {
        [Fact]
        public async Task SecurityUtilsRoundTripsStringsAndFilesAndFailsOnAWrongKey()
        {
            string key = SecurityUtils.GenerateKey();
            string secret = await SecurityUtils.Encrypt(key, "基金 data");
            Assert.Equal("基金 data", await SecurityUtils.DecryptToString(key, secret));
            // Decrypting with a different generated key yields null rather than throwing.
            Assert.Null(await SecurityUtils.Decrypt(SecurityUtils.GenerateKey(), secret));

            string plain = Path.GetTempFileName(), encrypted = plain + ".enc", back = plain + ".back";
            // 5000 zero bytes are encrypted from file to file and decrypted to a third file for
            // comparison.
            File.WriteAllBytes(plain, new byte[5000]);
            await SecurityUtils.Encrypt(key, plain, encrypted);
            await SecurityUtils.Decrypt(key, encrypted, back);
            Assert.Equal(new byte[5000], File.ReadAllBytes(back));

            // a failure leaves no partial output file and gives no ciphertext
            await SecurityUtils.Decrypt(SecurityUtils.GenerateKey(), encrypted, back);
            Assert.False(File.Exists(back));
            // Here the key is a 5-byte array rather than a generated key string.
            Assert.Null(await SecurityUtils.Encrypt(new byte[5], "基金 data"));
        }

        [Fact]
        public void EncryptionUtilDecryptsWhatItEncryptsWithTheKeyOfItsMain()
        {
            string key = "MTIzNDU2Nzg5MDEyMzQ1Ng==";
            // EncryptionUtil takes the text first and the key second, the reverse of the argument
            // order in SecurityUtils.
            string secret = EncryptionUtil.Encrypt("{'a''b'}", key);
            Assert.NotEqual("{'a''b'}", secret);
            Assert.Equal("{'a''b'}", EncryptionUtil.Decrypt(secret, key));
        }
    }
}
