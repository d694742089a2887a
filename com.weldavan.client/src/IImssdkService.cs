using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.weldavan.client
{
    /// <summary>
    /// Certificate services behind a platform implementation. Initialization takes the server host
    /// and port and returns a UUID for certificate requests, and the certificate calls are keyed by
    /// username. PostUrlToString differs from ServerTools: cookies come as one string, files as an
    /// array, and the caller sets a timeout.
    /// </summary>
    public interface IImssdkService
    {
        /// <summary>
        /// 初始化证书环境
        /// </summary>
        /// <param name="host">服务器地址</param>
        /// <param name="port">服务器端口</param>
        /// <param name="certContent">违约证书内容</param>
        /// <param name="enableLog">是否开启sdk日志</param>
        /// <returns>UUID，用于生成证书请求</returns>
        Task<string> Initialization(string host, int port, string certContent, bool enableLog);


        /// <summary>
        /// 检查服务器的用户证书状态
        /// </summary>
        /// <param name="username">用户名</param>
        /// <returns></returns>
        Task<bool> CertOnlineStateQuery(string username);

        /// <summary>
        /// 下载证书
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        Task<bool> CertDownload(string username);

        /// <summary>
        /// 检查用户证书是否存在
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        bool CertExists(string username);

        /// <summary>
        /// 删除用户证书
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        bool DeleteCert(string username);

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="username">已登录用户</param>
        /// <param name="plainText">原文</param>
        /// <returns></returns>
        Task<string> Sign(string username, string plainText);

        /// <summary>
        /// 提交请求
        /// </summary>
        /// <param name="urlPrefix"></param>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="headers"></param>
        /// <param name="uploadFiles"></param>
        /// <param name="cookies"></param>
        /// <param name="querySessionId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<PostResponse> PostUrlToString(string urlPrefix, string url, Dictionary<string, string> data, Dictionary<string, string> headers, string[] uploadFiles, string cookies, bool querySessionId, int timeout);
    }
}
