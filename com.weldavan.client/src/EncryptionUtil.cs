/*
 * Wraps Rijndael with a 128-bit block, ECB mode and PKCS7 padding as symmetric encrypt and decrypt
 * helpers. The overloads only convert their inputs. String keys are Base64-decoded, plaintext
 * strings use UTF-8 bytes, and ciphertext strings are Base64. Every overload funnels into the two
 * byte-array methods. Main round-trips sample data with a fixed key and prints the results.
 */
using System;

using System.Text;
using System.Security.Cryptography;
using NLog;

namespace com.weldavan.client
{
    public class EncryptionUtil
    {
        private static readonly ILogger logger = LogManager.GetLogger("EncryptionUtil", typeof(SecurityUtils));


     
        private const string CLIENT_KEY_STR = "<CLIENT_KEY_PLACEHOLDER>";




        /// <summary>
        /// 使用AES算法进行数据加密
        /// </summary>
        /// <param name="src">待加密的字节数组</param>
        /// <param name="key">加密使用的密钥</param>
        /// <returns>加密后的字节数组</returns>
        public static byte[] Encrypt(byte[] src, byte[] key)
        {
            // The key must be 16, 24 or 32 bytes, or setting Key throws. ECB uses no IV, so equal
            // 16-byte plaintext blocks give equal ciphertext blocks. PKCS7 always adds padding,
            // e.g. 20 bytes of input become 32 bytes and 16 bytes become 32.
            using (RijndaelManaged rm = new RijndaelManaged())
            {
                rm.Key = key;
                rm.Mode = CipherMode.ECB;
                rm.Padding = PaddingMode.PKCS7;

                using (var ic = rm.CreateEncryptor())
                {
                    // The whole input is transformed in one call, so output length is the input
                    // rounded up to the next full 16-byte block.
                    return ic.TransformFinalBlock(src, 0, src.Length);
                }
            }
            
        }

        /// <summary>
        /// 使用AES算法进行数据加密
        /// </summary>
        /// <param name="src">待加密的数据</param>
        /// <param name="key">加密使用的密钥</param>
        /// <returns>加密后的字节数组</returns>
        public static byte[] Encrypt(byte[] src, string key)
        {
            // The key string is Base64 of the raw key bytes; text that is not valid Base64 throws
            // FormatException.
            var keyBs = Convert.FromBase64String(key);
            return Encrypt(src, keyBs);

        }

        /// <summary>
        /// 使用AES算法进行数据加密
        /// </summary>
        /// <param name="src">待加密的数据</param>
        /// <param name="key">加密使用的密钥</param>
        /// <returns>加密后的字符串</returns>
        public static string Encrypt(string src, byte[] key)
        {

            var srcBs = Encoding.UTF8.GetBytes(src);
            var encBs = Encrypt(srcBs, key);         
            // The ciphertext is returned as Base64, e.g. 32 bytes become 44 characters.
            return Convert.ToBase64String(encBs, 0, encBs.Length);
           
        }

        /// <summary>
        /// 使用AES算法进行数据加密
        /// </summary>
        /// <param name="src">待加密的数据</param>
        /// <param name="key">加密使用的密钥</param>
        /// <returns>加密后的字符串</returns>
        public static string Encrypt(string src, string key)
        {
            var keyBs = Convert.FromBase64String(key);

            return Encrypt(src, keyBs);

        }

   


        /// <summary>
        /// 使用AES算法进行数据解密
        /// </summary>
        /// <param name="src">待解密的字节数组</param>
        /// <param name="key">解密使用的密钥</param>
        /// <returns>解密后的字节数组</returns>
        public static byte[] Decrypt(byte[] src, byte[] key)
        {
            // Settings must match Encrypt exactly, including ECB and PKCS7, or the padding check
            // fails.
            using (RijndaelManaged rm = new RijndaelManaged())
            {
                rm.Key = key;
                rm.Mode = CipherMode.ECB;
                rm.Padding = PaddingMode.PKCS7;

                using (var ic = rm.CreateDecryptor())
                {
                    // Input length must be a multiple of 16. A wrong key or corrupt data usually
                    // fails the padding check and throws CryptographicException.
                    return ic.TransformFinalBlock(src, 0, src.Length);
                }
            }
         
        }

        /// <summary>
        /// 使用AES算法进行数据解密
        /// </summary>
        /// <param name="src">待解密的字节数组</param>
        /// <param name="key">解密使用的密钥</param>
        /// <returns>解密后的字节数组</returns>
        public static byte[] Decrypt(byte[] src, string key)
        {
            var keyBs = Convert.FromBase64String(key);

            return Decrypt(src, keyBs);
        }
        /// <summary>
        /// 使用AES算法进行数据解密
        /// </summary>
        /// <param name="src">待解密的base64字符串</param>
        /// <param name="key">解密使用的密钥</param>
        /// <returns>解密后的字符串</returns>
        public static string Decrypt(string src, byte[] key)
        {
            // Reverses Encrypt(string, byte[]): Base64 text to ciphertext bytes, then decrypted
            // bytes read back as UTF-8.
            var srcBs = Convert.FromBase64String(src);
            var decBs = Decrypt(srcBs, key);
           
            return Encoding.UTF8.GetString(decBs);
         
        }
        /// <summary>
        /// 使用AES算法进行数据解密
        /// </summary>
        /// <param name="src">待解密的base64字符串</param>
        /// <param name="key">解密使用的密钥</param>
        /// <returns>解密后的字符串</returns>
        public static string Decrypt(string src, string key)
        {
            var keyBs = Convert.FromBase64String(key);

            return Decrypt(src, keyBs);
           
        }


        /// <summary>
        /// 测试用例
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
          

            string key = "MTIzNDU2Nzg5MDEyMzQ1Ng==";
            string origData = "{'a''b'}";
            // 64 Base64 characters with no padding decode to 48 bytes, three AES blocks.
            string encData = "RMLdXfj3vOUuVeJAG2XKcMK7AtRpw7BJIN2Fud3YNRs10hcLdAEDVtfmXVynHZ6b";

            string decData2 = Decrypt(encData, key);

            Console.WriteLine("["+encData + "]");
            Console.WriteLine("[" + decData2 + "]");

            origData = "{'a''b'}";
            // The 8-byte UTF-8 input pads to one 16-byte block, so the printed result is 24 Base64
            // characters.
            string encData3 = Encrypt(origData, key);


            Console.WriteLine("[" + encData3 + "]");

        }
    }





  
}
