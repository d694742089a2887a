// Stand-in Android host: the IMS SDK and its certificate server. Certificates are made in a folder
// (setting IMS_CERT_DIR) that the fund server stand-in reads too; an ECDSA P-256 key stands in for
// SM2. PostUrlToString posts for real and accepts the server's certificate, since the SM2 channel
// check belongs to the real SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using com.weldavan.client;
using Xamarin.Essentials;

namespace AndroidHost
{
    public class ImssdkService : IImssdkService
    {
        public static string CertFolder => Directory.CreateDirectory(Environment.GetEnvironmentVariable("IMS_CERT_DIR")).FullName;

        private static string CertPath(string username, string ext)
        {
            return Path.Combine(CertFolder, Convert.ToHexString(Encoding.UTF8.GetBytes(username)) + ext);
        }

        public Task<string> Initialization(string host, int port, string certContent, bool enableLog)
        {
            try
            {
                using (var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certContent)))
                {
                    Platform.Show("[imssdk] ready for " + host + ":" + port + ", trusting " + cert.Subject);
                }
                return Task.FromResult("");
            }
            catch (Exception e)
            {
                return Task.FromResult("证书内容无效: " + e.Message);
            }
        }

        public Task<bool> CertOnlineStateQuery(string username) => Task.FromResult(CertExists(username));

        public Task<bool> CertDownload(string username)
        {
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=" + Convert.ToHexString(Encoding.UTF8.GetBytes(username)), key, HashAlgorithmName.SHA256);
                using (var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    File.WriteAllBytes(CertPath(username, ".key"), key.ExportPkcs8PrivateKey());
                    File.WriteAllBytes(CertPath(username, ".cer"), cert.Export(X509ContentType.Cert));
                }
            }
            Platform.Show("[imssdk] certificate issued for " + username);
            return Task.FromResult(true);
        }

        public bool CertExists(string username)
        {
            return File.Exists(CertPath(username, ".key")) && File.Exists(CertPath(username, ".cer"));
        }

        public bool DeleteCert(string username)
        {
            bool existed = CertExists(username);
            File.Delete(CertPath(username, ".key"));
            File.Delete(CertPath(username, ".cer"));
            return existed;
        }

        public Task<string> Sign(string username, string plainText)
        {
            using (var key = ECDsa.Create())
            {
                key.ImportPkcs8PrivateKey(File.ReadAllBytes(CertPath(username, ".key")), out _);
                return Task.FromResult(Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(plainText), HashAlgorithmName.SHA256)));
            }
        }

        public async Task<PostResponse> PostUrlToString(string urlPrefix, string url, Dictionary<string, string> data, Dictionary<string, string> headers, string[] uploadFiles, string cookies, bool querySessionId, int timeout)
        {
            var handler = new HttpClientHandler
            {
                UseCookies = false,
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true
            };
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeout) })
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                HttpContent form = new FormUrlEncodedContent(data);
                if (uploadFiles != null && uploadFiles.Length > 0)
                {
                    var multipart = new MultipartFormDataContent { { form, "data" } };
                    foreach (var file in uploadFiles)
                    {
                        multipart.Add(new ByteArrayContent(File.ReadAllBytes(file)), "file", Path.GetFileName(file));
                    }
                    form = multipart;
                }
                request.Content = form;
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    request.Headers.Add(header.Key, header.Value);
                }
                if (!string.IsNullOrEmpty(cookies))
                {
                    request.Headers.Add("Cookie", cookies);
                }
                using (var response = await client.SendAsync(request))
                {
                    var result = new PostResponse
                    {
                        ResponseCode = (int)response.StatusCode,
                        ResponseData = await response.Content.ReadAsStringAsync(),
                        ResponseCookies = new List<Cookie>()
                    };
                    IEnumerable<string> setCookies;
                    if (querySessionId && response.Headers.TryGetValues("Set-Cookie", out setCookies))
                    {
                        var container = new CookieContainer();
                        foreach (var setCookie in setCookies)
                        {
                            container.SetCookies(new Uri(url), setCookie);
                        }
                        result.ResponseCookies.AddRange(container.GetCookies(new Uri(url)).Cast<Cookie>());
                    }
                    return result;
                }
            }
        }
    }
}
