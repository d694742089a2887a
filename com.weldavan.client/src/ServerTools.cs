/*
 * Sends POST requests to a server and returns the status code and body as a PostResponse.
 * Instances are cached per base address string, so each server keeps one HttpClient and one cookie
 * jar across calls. PostUrlToStringAsync sends a url-encoded form, or a multipart form when files
 * are given; UploadFileAsync always sends multipart. Before sending, session cookies held in
 * GlobalData are copied into the jar, except on a session query. On a session query, the cookies
 * the jar then holds for the server are returned. A status outside the 2xx range throws instead of
 * returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace com.weldavan.client
{
    public class ServerTools
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        private HttpClient client;
        /// <summary>
        /// Shared with the handler, so cookies set by one response are sent on later requests to
        /// the same server; session cookies are injected here and read back from here.
        /// </summary>
        private CookieContainer cookieContainer;
        private Uri baseAddress;

        private static Dictionary<string, ServerTools> servers = new Dictionary<string, ServerTools>();

        /// <summary>
        /// Reachable only through GetInstance; throws if baseAddress is not an absolute URI.
        /// </summary>
        private ServerTools(string baseAddress)
        {

            this.baseAddress = new Uri(baseAddress);

            cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler() { CookieContainer = cookieContainer, UseCookies = true };

            client = new HttpClient(handler) { BaseAddress = this.baseAddress };

        }

        public static ServerTools GetInstance(string baseAddress)
        {
            if (servers.ContainsKey(baseAddress))
            {
                return servers[baseAddress];
            }
            else
            {
                var server = new ServerTools(baseAddress);
                // A bad address throws in the constructor before this line, so it is never cached.
                servers.Add(baseAddress, server);

                return server;
            }
        }

        /// <summary>
        ///     向平台发送请求
        /// </summary>
        /// <param name="url">请求路径</param>
        /// <param name="postData">请求参数</param>
        /// <param name="headers">头部参数</param>
        /// <param name="uploadFiles">待上传文件列表，文件路径需要确保是正确的</param>
        /// <param name="querySessionId"></param>
        /// <returns></returns>
        public async Task<PostResponse> PostUrlToStringAsync(string url, Dictionary<string, string> postData, Dictionary<string, string> headers, List<string> uploadFiles, bool querySessionId = false)
        {

            logger.Debug("connect to server: " + url);

            HttpContent content = null;

            // Null postData means no form body, while an empty dictionary still yields an empty
            // url-encoded body.
            var postContent = (postData == null) ? null : new FormUrlEncodedContent(postData);

            //如果有文件列表上传
            if (uploadFiles != null && uploadFiles.Count > 0)
            {
                var multiContent = new MultipartFormDataContent();
                if (postContent != null)
                {
                    // The whole url-encoded form becomes a single part named "data", not separate
                    // fields.
                    multiContent.Add(postContent, "data");
                }

                content = multiContent;

                try
                {
                    foreach (var fileName in uploadFiles)
                    {
                        // The full path is sent as the part's file name. A missing file throws
                        // here, before anything is sent, and closes the files opened before it.
                        var streamContent = new StreamContent(File.OpenRead(fileName));
                        streamContent.Headers.Add("Content-Type", "application/octet-stream");

                        multiContent.Add(streamContent, "file", fileName);
                    }
                }
                catch
                {
                    multiContent.Dispose();
                    throw;
                }
            }
            else
            {
                // Without files the body is the url-encoded form, or there is no body at all when
                // postData is null.
                content = postContent;
            }

            PostResponse res = new PostResponse();

            // A session query skips injection and starts from whatever the jar already holds.
            if (!querySessionId)
            {
                if (GlobalData.Instance.LastSessionCookies != null)
                {
                    foreach (var cookie in GlobalData.Instance.LastSessionCookies)
                    {
                        // Only the name and value are copied, scoped to baseAddress, and this is
                        // repeated on every call.
                        cookieContainer.Add(baseAddress, new Cookie(cookie.Name, cookie.Value));
                        logger.Debug("add cookie," + cookie.Name);
                    }
                }
            }

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                //添加头部参数
                if (headers != null && headers.Count > 0)
                {
                    foreach (var item in headers)
                    {
                        // Only request headers are accepted here; a content header name such as
                        // Content-Type throws.
                        request.Headers.Add(item.Key, item.Value);
                    }
                }

                request.Content = content;
                HttpResponseMessage response = await client.SendAsync(request);

                // Throws HttpRequestException on any non-2xx status, so a returned ResponseCode is
                // always between 200 and 299.
                response.EnsureSuccessStatusCode();

                res.ResponseCode = (int)response.StatusCode;
                res.ResponseData = await response.Content.ReadAsStringAsync();

                logger.Debug("ResponseCode=" + res.ResponseCode.ToString());
                logger.Debug("ResponseData=" + res.ResponseData);

                if (querySessionId)
                {
                    // Includes both the cookies injected earlier and those set by this response.
                    var serverCookieCollection = cookieContainer.GetCookies(baseAddress);
                    res.ResponseCookies = new List<Cookie>();

                    foreach (Cookie cookie in serverCookieCollection)
                    {
                        logger.Debug("cookie " + cookie.Name);
                        res.ResponseCookies.Add(cookie);
                    }
                }

                // Leaving the using block disposes the request, and with it the content and any
                // open file streams.
                return res;
            }

        }


        /// <summary>
        /// Always multipart, even with no files; it always injects session cookies, sets no content
        /// type on file parts and never returns cookies.
        /// </summary>
        public async Task<PostResponse> UploadFileAsync(string url, Dictionary<string, string> postData, Dictionary<string, string> headers, string[] files)
        {

            logger.Debug("upload to server: " + url);

            PostResponse res = new PostResponse();

            // postData must not be null here, because FormUrlEncodedContent rejects null.
            FormUrlEncodedContent dataContent = new FormUrlEncodedContent(postData);
            MultipartFormDataContent content = new MultipartFormDataContent();
            content.Add(dataContent, "data");

            // With no files, the request carries only the "data" part.
            if (files != null && files.Length != 0)
            {
                try
                {
                    foreach (string fileName in files)
                    {
                        var streamContent = new StreamContent(File.OpenRead(fileName));

                        content.Add(streamContent, "file", fileName);
                    }
                }
                catch
                {
                    content.Dispose();
                    throw;
                }
            }

            if (GlobalData.Instance.LastSessionCookies != null)
            {
                foreach (var cookie in GlobalData.Instance.LastSessionCookies)
                {
                    cookieContainer.Add(baseAddress, new Cookie(cookie.Name, cookie.Value));
                    logger.Debug("add cookie," + cookie.Name);
                }
            }

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                if (headers != null && headers.Count > 0)
                {
                    foreach (var item in headers)
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                }

                request.Content = content;

                HttpResponseMessage response = await client.SendAsync(request);

                response.EnsureSuccessStatusCode();

                res.ResponseCode = (int)response.StatusCode;
                res.ResponseData = await response.Content.ReadAsStringAsync();

                logger.Debug("ResponseCode=" + res.ResponseCode.ToString());
                logger.Debug("ResponseData=" + res.ResponseData);

                return res;
            }
        }



    }
}
