/*
 * Static string helpers: an MD5 digest of a text's UTF-8 bytes written as lowercase hex, and a new
 * GUID with its hyphens removed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace com.weldavan.client
{
    public class Utils
    {
        /// <summary>
        /// 日志器
        /// </summary>
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public Utils()
        {
        }

        public static string GetMD5Hash(string msg)
        {
            try
            {
                var md5 = MD5.Create();
                var msgBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(msg));
                var builder = "";
                for (var i = 0; i < msgBytes.Length; i++)
                {
                    // ToString("X") drops a leading zero, so PadLeft keeps two digits per byte;
                    // byte 0x0A gives "A", then "0A".
                    builder += msgBytes[i].ToString("X").PadLeft(2, '0');
                }
                // The loop builds uppercase hex, so it is lowered here.
                return builder.ToLower();
            }
            catch (Exception e)
            {
                // Any exception, such as a null msg, is logged and not rethrown, so callers get an
                // empty string instead.
                logger.Error(e, "GetMD5Hash error: " + e.Message);
            }
            return "";
        }

        /// <summary>
        /// 获取新的guid
        /// </summary>
        /// <returns></returns>
        public static string GetNewGuid()
        {
            // The default format has four hyphens; removing them leaves 32 hex digits.
            return Guid.NewGuid().ToString().Replace("-", "");
        }
    }
}
