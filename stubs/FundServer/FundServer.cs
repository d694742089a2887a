// Fund server stand-in: the fund server can't be had here, so this speaks the app's protocol on
// 127.0.0.1 as the app's own code writes and reads it (CallNormalServer, ParseServerResponse,
// GetSignMessage). Requests carry d1..d11 and d99; d99 is checked (sign type 1: MD5 with the sign
// key named by d10; type 3: the signature checked with the user's certificate named by d11, from
// the IMS certificate folder), d9 is decrypted with the key named by d5, and the answer is
// code, msg, d1..d10 with d9 encrypted the same way (gzip'd first, d3=1, when over 1 KB).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using com.weldavan.client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace FundServer
{
    public class FundServer
    {
        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly ConcurrentDictionary<string, string> encKeys = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> signKeys = new ConcurrentDictionary<string, string>();
        private readonly JsonObject settings;
        private readonly string certFolder;
        private readonly int httpPort;
        private readonly int httpsPort;
        private WebApplication web;

        /// <summary>
        /// Everything the server prints, one line a request.
        /// </summary>
        public event Action<string> Printed = line => Console.Out.WriteLine(line);

        public FundServer(int httpPort, int httpsPort, string settingsFile, string certFolder)
        {
            this.httpPort = httpPort;
            this.httpsPort = httpsPort;
            this.certFolder = certFolder;
            settings = JsonNode.Parse(File.ReadAllText(settingsFile)).AsObject();
            // the app's default key pair for Android, under its default key name
            var app = RuntimeEnvironment.GetInstance("建信生产");
            string defaultName = GlobalData.Instance.GetDefaultEncKeyIndex();
            encKeys[defaultName] = app.AndroidEncKeyValue;
            signKeys[defaultName] = app.AndroidSignKeyValue;
        }

        public string HttpUrl => "http://127.0.0.1:" + httpPort;

        public async Task StartAsync()
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var certificate = MakeCertificate();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, httpPort);
                kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate));
            });
            web = builder.Build();
            web.Run(Handle);
            await web.StartAsync();
            Printed("[server] listening on " + HttpUrl + " and https://127.0.0.1:" + httpsPort);
        }

        public Task WaitForShutdownAsync() => web.WaitForShutdownAsync();

        public async Task StopAsync()
        {
            await web.StopAsync();
            await web.DisposeAsync();
        }

        private static X509Certificate2 MakeCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
                }
            }
        }

        private async Task Handle(HttpContext context)
        {
            string path = context.Request.Path.Value ?? "";
            if (context.Request.Method == "GET" && path.EndsWith(".png"))
            {
                Printed("[server] GET " + path);
                context.Response.ContentType = "image/png";
                await context.Response.Body.WriteAsync(AdImage());
                return;
            }
            if (!path.EndsWith(".do"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            var request = await ReadRequest(context.Request);
            var fields = request.Item1;
            var files = request.Item2;
            string code = "0000", msg = "成功", answer = null;
            string d5 = fields.GetValueOrDefault("d5", ""), d10 = fields.GetValueOrDefault("d10", "");
            if ((fields.GetValueOrDefault("d4") == "1" && !encKeys.ContainsKey(d5)) || (fields.GetValueOrDefault("d6") == "1" && !signKeys.ContainsKey(d10)))
            {
                code = "1009";
                msg = "密钥已失效，请重新认证";
            }
            else if (!SignatureValid(fields))
            {
                code = "1007";
                msg = "签名验证失败";
            }
            else
            {
                var data = HttpUtility.ParseQueryString(await Decrypt(fields, fields.GetValueOrDefault("d9", "")));
                var decodedFiles = new List<byte[]>();
                foreach (var file in files)
                {
                    decodedFiles.Add(fields.GetValueOrDefault("d4") == "1" ? await SecurityUtils.Decrypt(encKeys[d5], file.Value) : file.Value);
                }
                answer = Answer(path, context, data, files.Select(f => f.Key).ToList(), decodedFiles);
            }
            string zipped = "";
            if (!context.Request.Cookies.ContainsKey("JSESSIONID") || path.EndsWith("/app/clientVersionCheck.do"))
            {
                context.Response.Cookies.Append("JSESSIONID", Guid.NewGuid().ToString("N"), new CookieOptions { Path = "/" });
            }
            var reply = new List<string> { "code=" + code, "msg=" + msg };
            if (answer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                string zip = "0";
                if (bytes.Length > 1024)
                {
                    bytes = Gzip(bytes);
                    zip = "1";
                    zipped = " (gzip)";
                }
                string d9 = fields.GetValueOrDefault("d4") == "1" ? await SecurityUtils.Encrypt(encKeys[d5], bytes) : Convert.ToBase64String(bytes);
                reply.AddRange(new[] { "d1=" + fields.GetValueOrDefault("d1"), "d2=" + DateTimeOffset.Now.ToUnixTimeMilliseconds(), "d3=" + zip,
                    "d4=" + fields.GetValueOrDefault("d4"), "d5=" + d5, "d6=" + fields.GetValueOrDefault("d6"), "d9=" + d9, "d10=" + d10 });
            }
            Printed("[server] " + path + " sign " + fields.GetValueOrDefault("d6") + " -> " + code + zipped);
            context.Response.ContentType = "text/plain; charset=utf-8";
            await context.Response.WriteAsync(string.Join("&", reply));
        }

        /// <summary>
        /// The form fields, from a urlencoded body or from the "data" part of a multipart body
        /// whose "file" parts are the uploads.
        /// </summary>
        private static async Task<Tuple<Dictionary<string, string>, List<KeyValuePair<string, byte[]>>>> ReadRequest(HttpRequest request)
        {
            var fields = new Dictionary<string, string>();
            var files = new List<KeyValuePair<string, byte[]>>();
            var form = await request.ReadFormAsync();
            foreach (var field in form)
            {
                if (field.Key == "data")
                {
                    var inner = HttpUtility.ParseQueryString(field.Value.ToString());
                    foreach (string key in inner.AllKeys)
                    {
                        fields[key] = inner[key];
                    }
                }
                else
                {
                    fields[field.Key] = field.Value.ToString();
                }
            }
            foreach (var file in form.Files)
            {
                using (var stream = new MemoryStream())
                {
                    await file.CopyToAsync(stream);
                    files.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(file.FileName), stream.ToArray()));
                }
            }
            return Tuple.Create(fields, files);
        }

        private static string SignText(Dictionary<string, string> fields)
        {
            var names = new SortedSet<string>(fields.Keys.Where(k => k != "d99" && !string.IsNullOrEmpty(fields[k])));
            return string.Concat(names.Select(n => n + fields[n]));
        }

        private bool SignatureValid(Dictionary<string, string> fields)
        {
            string d99 = fields.GetValueOrDefault("d99", "");
            if (fields.GetValueOrDefault("d6") == "1")
            {
                string key = signKeys[fields["d10"]];
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(key + SignText(fields) + key));
                return Convert.ToHexString(hash).Equals(d99, StringComparison.OrdinalIgnoreCase);
            }
            if (fields.GetValueOrDefault("d6") == "3")
            {
                string cert = Path.Combine(certFolder, Convert.ToHexString(Encoding.UTF8.GetBytes(fields.GetValueOrDefault("d11", ""))) + ".cer");
                try
                {
                    using (var certificate = X509CertificateLoader.LoadCertificateFromFile(cert))
                    using (var key = certificate.GetECDsaPublicKey())
                    {
                        return key.VerifyData(Encoding.UTF8.GetBytes(SignText(fields)), Convert.FromBase64String(d99), HashAlgorithmName.SHA256);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        private async Task<string> Decrypt(Dictionary<string, string> fields, string d9)
        {
            if (fields.GetValueOrDefault("d4") == "1")
            {
                return await SecurityUtils.DecryptToString(encKeys[fields["d5"]], d9);
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(d9));
        }

        private static byte[] Gzip(byte[] bytes)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private string Answer(string path, HttpContext context, System.Collections.Specialized.NameValueCollection data, List<string> fileNames, List<byte[]> files)
        {
            string prefix = path.Substring(0, path.LastIndexOf("/app/") < 0 ? 0 : path.LastIndexOf("/app/"));
            if (path.EndsWith("/app/clientVersionCheck.do"))
            {
                bool known = !string.IsNullOrEmpty(data["clientId"]) && !string.IsNullOrEmpty(data["clientSign"]);
                var check = new ClientVersionCheckResponse { Success = known, Msg = known ? "" : "缺少客户端标识" };
                if (known)
                {
                    check.SecretName = "S" + Guid.NewGuid().ToString("N");
                    check.SecretValue = SecurityUtils.GenerateKey();
                    check.SignName = check.SecretName;
                    check.SignValue = Guid.NewGuid().ToString("N");
                    encKeys[check.SecretName] = check.SecretValue;
                    signKeys[check.SignName] = check.SignValue;
                    check.UpdateStatu = (string)settings["UpdateStatu"];
                    check.UpdateDesc = (string)settings["UpdateDesc"];
                    check.UpgradeUrl = (string)settings["UpgradeUrl"];
                    check.ChannelList = new List<NameValue>
                    {
                        new NameValue("普通服务器", HttpUrl + prefix),
                        new NameValue("国密服务器", "guomi://127.0.0.1:" + httpsPort + prefix)
                    };
                }
                return JsonSerializer.Serialize(check, json);
            }
            if (path.EndsWith("/app/queryClientConfig.do"))
            {
                var config = settings["ClientConfig"].DeepClone();
                var openPage = config["OpenPageConfig"];
                if (openPage != null && ((string)openPage["ImgUrl"]).StartsWith("/"))
                {
                    openPage["ImgUrl"] = HttpUrl + prefix + (string)openPage["ImgUrl"];
                }
                return config.ToJsonString(json);
            }
            if (path.EndsWith("/app/recordClientInfo.do"))
            {
                Printed("[server] client info: " + string.Join(" ", Enumerable.Range(1, 18).Select(i => "p" + i + "=" + data["p" + i])));
                return "{\"Success\":true}";
            }
            var received = new JsonObject();
            foreach (string key in data.AllKeys.Where(k => k != null))
            {
                received[key] = data[key];
            }
            var uploads = new JsonArray();
            for (int i = 0; i < files.Count; i++)
            {
                uploads.Add(new JsonObject { ["name"] = fileNames[i], ["size"] = files[i].Length, ["sha256"] = Convert.ToHexString(SHA256.HashData(files[i])) });
            }
            return new JsonObject { ["path"] = path, ["fields"] = received, ["files"] = uploads }.ToJsonString(json);
        }

        private static byte[] AdImage()
        {
            var info = new SKImageInfo(720, 1280);
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint { Color = SKColors.White, TextSize = 64, IsAntialias = true })
            {
                surface.Canvas.Clear(new SKColor(46, 111, 216));
                surface.Canvas.DrawText("Fund AD", 220, 640, paint);
                using (var image = surface.Snapshot())
                using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return png.ToArray();
                }
            }
        }
    }
}
