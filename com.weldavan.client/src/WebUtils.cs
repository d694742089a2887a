/*
 * Static helpers to fetch a URL as a string through a shared cookie-aware client, download a URL
 * into a file, and URL-encode text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace com.weldavan.client
{
    public class WebUtils
    {
        static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        static readonly HttpClient client = new HttpClient();

        static readonly CookieContainer cookieContainer;

        static Uri baseAddress = new Uri("http://192.168.0.117:8090/fund-mobile");

        /// <summary>
        /// Builds the shared client on a handler that stores cookies; relative URLs passed to
        /// RequestUrlToStringAsync resolve against baseAddress.
        /// </summary>
        static WebUtils()
        {
            cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler() { CookieContainer = cookieContainer, UseCookies = true };

            client = new HttpClient(handler) { BaseAddress = baseAddress };
        }

        public static async Task<string> RequestUrlToStringAsync(string url)
        {
            // Throws HttpRequestException when the status is not a success.
            return await client.GetStringAsync(url);
        }

        /// <summary>
        /// 将URL的值下载为文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async static Task RequestUrlToFile(string url, string filePath)
        {
            bool finished = false;
            await Task.Run(() =>
            {

                // Downloads into a sibling file first, for example "data/a.json.tmp" for
                // "data/a.json", so a failed download leaves any existing target file intact.
                string tempFileName = filePath + ".tmp";

                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }

                using (WebClient webClient = new WebClient())
                {
                    string folder = System.IO.Path.GetDirectoryName(filePath);
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }
                    // Needs an absolute URL, and it uses neither the shared client's base address
                    // nor its cookies.
                    webClient.DownloadFile(new Uri(url), tempFileName);
                    if (System.IO.File.Exists(filePath))
                    {
                        // File.Move will not overwrite an existing file, so the old target is
                        // removed first.
                        System.IO.File.Delete(filePath);
                    }
                    System.IO.File.Move(tempFileName, filePath);

                    finished = true;
                }

                while (!finished) ;
            });
        }

        /// <summary>
        /// Spaces become '+' and reserved characters are percent-encoded: "a b&amp;c" gives
        /// "a+b%26c".
        /// </summary>
        public static string UrlEncode(string value)
        {
            return HttpUtility.UrlEncode(value);
        }
    }
}
