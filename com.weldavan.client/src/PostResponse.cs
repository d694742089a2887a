using System.Net;
using System.Collections.Generic;

namespace com.weldavan.client
{
    /// <summary>
    /// Outcome of a post request; ResponseCookies and ResponseData stay null unless assigned.
    /// </summary>
    public class PostResponse
    {
        public PostResponse()
        {
        }
        /// <summary>
        /// HTTP Response Code
        /// </summary>
        public int ResponseCode { get; set; }
        /// <summary>
        /// HTTP Response Data
        /// </summary>
        public string ResponseData { get; set; }

        /// <summary>
        /// HTTP Response Cookies
        /// </summary>
        public List<Cookie> ResponseCookies { get; set; }
    }
}
