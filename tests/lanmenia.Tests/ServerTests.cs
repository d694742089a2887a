using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using com.weldavan.client;
using Xunit;

namespace lanmenia.Tests
{
    public class ServerTests : IClassFixture<Server>
    {
        private readonly Server server;

        public ServerTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// URL-encodes url and data, so the data's own &amp; and = stay inside one parameter;
        /// signType and signIdKey are added as given. For example, DataRequest("a=1") gives
        /// "...&amp;data=a%3d1&amp;signType=1&amp;encType=1&amp;channelType=&amp;signIdKey=".
        /// </summary>
        private static string DataRequest(string data, string signType = "1", string signIdKey = "")
        {
            return "dataRequest?url=" + HttpUtility.UrlEncode("/gmmob/app/fund/query.do") + "&data=" + HttpUtility.UrlEncode(data)
                + "&signType=" + signType + "&encType=1&channelType=&signIdKey=" + signIdKey;
        }

        [Fact]
        public void DataRequestIsAnsweredByTheServer()
        {
            using (var phone = new Phone(server).AtHome())
            {
                Assert.Equal("[eval] cb(true,'',{\"path\":\"/gmmob/app/fund/query.do\",\"fields\":{\"fundCode\":\"000001\",\"name\":\"基金\"},\"files\":[]})",
                    phone.Call(DataRequest("fundCode=000001&name=基金")));
                // A 3000-character field makes a large reply; the "(gzip)" server line awaited
                // below is expected from this request.
                string big = new string('x', 3000);
                Assert.Contains(big, phone.Call(DataRequest("memo=" + big)));
            }
            // Server.WaitFor scans every line printed so far, not only new ones, so lines printed
            // while the phone was open still match.
            server.WaitFor(@"query\.do sign 1 -> 0000$");
            server.WaitFor(@"query\.do sign 1 -> 0000 \(gzip\)$");
        }

        [Fact]
        public async Task ForgottenKeysAreRenewedByAnotherVersionCheck()
        {
            using (var phone = new Phone(server).AtHome())
            {
                // After the restart, the server no longer has the keys issued to the phone, so the
                // next query must first be refused with 1009. It must then be followed by a
                // clientVersionCheck and end in a successful query.do.
                await server.Restart();
                Assert.StartsWith("[eval] cb(true,'',{", phone.Call(DataRequest("a=1")));
            }
            var lines = server.Lines;
            int refused = lines.FindIndex(l => l.EndsWith("query.do sign 1 -> 1009"));
            Assert.True(refused >= 0);
            Assert.Contains(lines.Skip(refused), l => l.Contains("clientVersionCheck.do sign 1 -> 0000"));
            Assert.EndsWith("query.do sign 1 -> 0000", lines.Last(l => l.Contains("query.do")));
        }

        [Fact]
        public async Task UploadReadsAFileThatIsOpenElsewhere()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "note");
            // The read handle stays open during the upload, so the upload must be able to read a
            // file that another handle holds.
            using (File.OpenRead(file))
            {
                var response = await ServerTools.GetInstance(server.Instance.HttpUrl)
                    .PostUrlToStringAsync("/gmmob/app/upload.do", new Dictionary<string, string> { { "d1", "1" } }, null, new List<string> { file });
                Assert.StartsWith("code=", response.ResponseData);
            }
        }

        [Fact]
        public void CertificateSignatureFallsBackToMd5AndDropsTheCertificate()
        {
            using (var phone = new Phone(server).AtHome())
            {
                // Waits for the [imssdk] ready line before sending a signType 3 request.
                phone.Shown(@"^\[imssdk\] ready");
                Assert.StartsWith("[eval] cb(true,'',{", phone.Call(DataRequest("a=1", "3", "user1")));
                server.WaitFor(@"query\.do sign 3 -> 0000$");

                // the server now holds another certificate for user1: the signature fails
                string cer = Path.Combine(server.CertFolder, Convert.ToHexString(Encoding.UTF8.GetBytes("user1")) + ".cer");
                // Overwrites the stored certificate for "user1" (7573657231.cer, the hex of its
                // UTF-8 bytes) with an unrelated self-signed one, so the next signType 3 check
                // fails.
                using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
                using (var other = new CertificateRequest("CN=other", key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)))
                {
                    File.WriteAllBytes(cer, other.Export(X509ContentType.Cert));
                }
                // The page still gets success: sign 3 is logged as 1007, the last query.do line is
                // a sign 1 success, and the certificate file is removed.
                Assert.StartsWith("[eval] cb(true,'',{", phone.Call(DataRequest("a=2", "3", "user1")));
                server.WaitFor(@"query\.do sign 3 -> 1007$");
                Assert.EndsWith("query.do sign 1 -> 0000", server.Lines.Last(l => l.Contains("query.do")));
                Assert.False(File.Exists(cer));
            }
        }
    }
}
