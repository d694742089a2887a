/*
 * AES-256 in CBC mode with PKCS7 padding for files, streams, byte arrays and strings. All of them
 * share one format: a random 16-byte IV written in the clear, followed by the ciphertext. Keys are
 * passed as Base64 strings, which GenerateKey produces, or as raw bytes. String keys are decoded
 * from Base64, either directly or through the overload they call. String input is UTF-8 text for
 * encryption but Base64 ciphertext for decryption. The byte-array and string forms end up in one
 * stream Encrypt and one stream Decrypt, while the file forms carry their own copy of the loop.
 * Error handling differs by form: the file methods log and delete the output, the stream Encrypt
 * rethrows, and the Decrypt and string-returning Encrypt methods log and return null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace com.weldavan.client
{
    public class SecurityUtils
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetLogger("EncryptionUtil", typeof(SecurityUtils));

        /// <summary>
        /// 生成一个用于AES加密的密钥
        /// </summary>
        public static string GenerateKey()
        {
            // With KeySize 256 the key is 32 random bytes, so the Base64 string has 44 characters.
            // Only the key is returned, not an IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.KeySize = 256;
                aesAlg.BlockSize = 128;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.GenerateKey();
                return Convert.ToBase64String(aesAlg.Key);
            }
        }

        /// <summary>
        /// Encrypts a whole file to a new file written as IV then ciphertext. Errors are logged and
        /// the output file is removed, so after a missing input or a failure midway there is no
        /// output file and an upload of it fails.
        /// </summary>
        public static async Task Encrypt(string key, string inputFile, string outputFile)
        {
            // The key is decoded before the try, so a key that is not valid Base64 throws
            // FormatException to the caller instead of being logged. The same holds in every
            // string-key overload.
            byte[] k = Convert.FromBase64String(key);
            try
            {
                if (!File.Exists(inputFile))
                {
                    throw new Exception("输入文件不存在");
                }
                // File.OpenWrite below does not truncate, so an older, longer output file is
                // deleted first. Otherwise its tail bytes would remain after the new ciphertext.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                if (File.Exists(outputFile))
                {
                    throw new Exception("目标文件已存在");
                }
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.GenerateIV();
                    // Setting Key lets the key's own length decide the AES variant. A length that
                    // AES does not allow throws here, and the catch logs it.
                    aes.Key = k;

                    var iv = aes.IV;
                    using (Stream inputStream = File.OpenRead(inputFile))
                    {
                        using (Stream outputStream = File.OpenWrite(outputFile))
                        {
                            // The IV is written in the clear before the CryptoStream wraps the
                            // stream, so decryption reads the first 16 bytes back as the IV.
                            outputStream.Write(iv, 0, iv.Length);
                            // Disposing the CryptoStream writes the final padded block. A 20-byte
                            // input becomes 16 IV bytes plus 32 ciphertext bytes, 48 in all, and
                            // an empty input gives 32.
                            using (var cryptoStream = new CryptoStream(outputStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                byte[] buf = new byte[1024];
                                int length = 0;
                                while ((length = await inputStream.ReadAsync(buf, 0, buf.Length)) > 0)
                                {
                                    await cryptoStream.WriteAsync(buf, 0, length);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Encrypt error: " + ex.Message);
                // File.Delete does nothing for a missing path, so this line is harmless when the
                // failure came before the output existed. When the input is missing, a
                // pre-existing output file is removed here.
                File.Delete(outputFile);
            }
        }

        /// <summary>
        /// Writes IV plus ciphertext to the caller's stream. The CryptoStream closes outputStream
        /// when it is disposed, so the stream cannot be written to afterwards, although a
        /// MemoryStream can still be read with ToArray. Exceptions are logged and thrown again.
        /// </summary>
        public static async Task Encrypt(byte[] key, byte[] src, Stream outputStream)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.GenerateIV();
                    aes.Key = key;
                    var iv = aes.IV;
                    outputStream.Write(iv, 0, iv.Length);
                    using (var cryptoStream = new CryptoStream(outputStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // The whole array goes through a single write. The padded final block is
                        // only produced when the CryptoStream is disposed at the end of the using.
                        await cryptoStream.WriteAsync(src, 0, src.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Encrypt error: " + ex.Message);
                throw;
            }
        }

        public static async Task Encrypt(string key, byte[] src, Stream outputStream)
        {
            byte[] k = Convert.FromBase64String(key);
            await Encrypt(k, src, outputStream);
        }

        public static async Task Encrypt(byte[] key, string src, Stream outputStream)
        {
            // The text is encoded as UTF-8, and DecryptToString decodes it the same way.
            byte[] s = Encoding.UTF8.GetBytes(src);
            await Encrypt(key, s, outputStream);
        }

        public static async Task Encrypt(string key, string src, Stream outputStream)
        {
            byte[] k = Convert.FromBase64String(key);
            await Encrypt(k, src, outputStream);
        }

        /// <summary>
        /// Returns Base64 of IV plus ciphertext, or null when the encryption fails.
        /// </summary>
        public static async Task<string> Encrypt(byte[] key, byte[] src)
        {
            try
            {
                // The stream overload logs and rethrows, so a failure is logged twice before null
                // is returned. A 20-byte input gives 48 bytes, which become 64 Base64 characters.
                MemoryStream ms = new MemoryStream();
                await Encrypt(key, src, ms);
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Encrypt error: " + ex.Message);
                return null;
            }
        }

        public static async Task<string> Encrypt(string key, byte[] src)
        {
            byte[] k = Convert.FromBase64String(key);
            return await Encrypt(k, src);
        }

        public static async Task<string> Encrypt(byte[] key, string src)
        {
            byte[] s = Encoding.UTF8.GetBytes(src);
            return await Encrypt(key, s);
        }

        public static async Task<string> Encrypt(string key, string src)
        {
            byte[] k = Convert.FromBase64String(key);
            return await Encrypt(k, src);
        }

        /// <summary>
        /// Reverse of the file Encrypt: the first 16 bytes are the IV and the rest is ciphertext.
        /// Errors are logged and the output file is removed, so a wrong key or corrupt data leaves
        /// no partial output file.
        /// </summary>
        public static async Task Decrypt(string key, string inputFile, string outputFile)
        {
            byte[] k = Convert.FromBase64String(key);
            try
            {
                if (!File.Exists(inputFile))
                {
                    throw new Exception("源文件不存在");
                }
                // The output is deleted first for the same reason as in Encrypt: File.OpenWrite
                // does not truncate.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                if (File.Exists(outputFile))
                {
                    throw new Exception("目标文件已存在");
                }
                using (Stream inputStream = File.OpenRead(inputFile))
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.KeySize = 256;
                        aes.BlockSize = 128;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;
                        aes.Key = k;

                        // aes.IV is read only for its length, 16 bytes for a 128-bit block; the
                        // real IV comes from the stream. Read may return fewer bytes than asked,
                        // so the loop keeps reading until 16 bytes are filled. If the stream ends
                        // first, the rest of iv stays zero.
                        var iv = new byte[aes.IV.Length];
                        var offset = aes.IV.Length;
                        var cnt = 0;
                        while (offset > 0)
                        {
                            int end = inputStream.Read(iv, cnt, offset);
                            if (end == 0)
                            {
                                break;
                            }
                            cnt += end;
                            offset -= end;
                        }
                        // The decryptor is built from k and the IV read from the file, not from
                        // aes.IV. The padding on the final block is checked and stripped when the
                        // ciphertext runs out.
                        using (var cryptoStream = new CryptoStream(inputStream, aes.CreateDecryptor(k, iv), CryptoStreamMode.Read))
                        {
                            using (var bs = new BufferedStream(cryptoStream))
                            {
                                // Plain bytes are streamed to disk in 1024-byte chunks rather than
                                // held in memory. Because of this, a late failure can leave the
                                // partial file that the catch deletes.
                                using (Stream outputStream = File.OpenWrite(outputFile))
                                {
                                    byte[] buf = new byte[1024];
                                    int length = 0;
                                    while ((length = await bs.ReadAsync(buf, 0, buf.Length)) > 0)
                                    {
                                        await outputStream.WriteAsync(buf, 0, length);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Decrypt error: " + ex.Message);
                File.Delete(outputFile);
            }
        }

        public static async Task<byte[]> Decrypt(byte[] key, Stream inStream)
        {
            // Reads the IV and ciphertext from the stream's current position to its end. Disposing
            // the CryptoStream also closes inStream, so the caller cannot read from it afterwards.
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;

                    // This is the same IV read as in the file Decrypt: up to 16 bytes, with a
                    // short stream leaving the rest zero.
                    var iv = new byte[aes.IV.Length];
                    var offset = aes.IV.Length;
                    var cnt = 0;
                    while (offset > 0)
                    {
                        int end = inStream.Read(iv, cnt, offset);
                        if (end == 0)
                        {
                            break;
                        }
                        cnt += end;
                        offset -= end;
                    }

                    using (var cryptoStream = new CryptoStream(inStream, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                    {
                        using (var bs = new BufferedStream(cryptoStream))
                        {
                            // Unlike the file Decrypt, the whole plain text is gathered in memory
                            // and returned as one array.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                byte[] buf = new byte[1024];
                                int length = 0;
                                while ((length = await bs.ReadAsync(buf, 0, buf.Length)) > 0)
                                {
                                    await ms.WriteAsync(buf, 0, length);
                                }
                                return ms.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is not rethrown, and the method falls through to return null.
                logger.Error(ex, "Decrypt error: " + ex.Message);
            }
            return null;
        }

        public static async Task<byte[]> Decrypt(string key, Stream inStream)
        {
            byte[] k = Convert.FromBase64String(key);
            return await Decrypt(k, inStream);
        }

        public static async Task<byte[]> Decrypt(byte[] key, byte[] src)
        {
            // The stream Decrypt returns null instead of throwing, so this catch covers the copy
            // itself. For example, a null src is caught here and also yields null.
            try
            {
                MemoryStream ms = new MemoryStream();
                await ms.WriteAsync(src, 0, src.Length);
                // The position must go back to 0 after the write. Otherwise the IV read would
                // start at the end and get no bytes.
                ms.Position = 0;
                return await Decrypt(key, ms);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Decrypt error: " + ex.Message);
            }
            return null;
        }

        public static async Task<byte[]> Decrypt(string key, byte[] src)
        {
            byte[] k = Convert.FromBase64String(key);
            return await Decrypt(k, src);
        }

        public static async Task<byte[]> Decrypt(byte[] key, string src)
        {
            // src is the Base64 text that the string-returning Encrypt produces. Invalid Base64
            // throws FormatException here, outside any catch.
            byte[] s = Convert.FromBase64String(src);
            return await Decrypt(key, s);
        }

        public static async Task<byte[]> Decrypt(string key, string src)
        {
            byte[] k = Convert.FromBase64String(key);
            return await Decrypt(k, src);
        }

        public static async Task<string> DecryptToString(byte[] key, Stream inStream)
        {
            var rs = await Decrypt(key, inStream);
            // When Decrypt returns null after a logged error, this returns null too.
            return rs == null ? null : Encoding.UTF8.GetString(rs);
        }

        public static async Task<string> DecryptToString(string key, Stream inStream)
        {
            byte[] k = Convert.FromBase64String(key);
            return await DecryptToString(k, inStream);
        }

        public static async Task<string> DecryptToString(byte[] key, string src)
        {
            var rs = await Decrypt(key, src);
            // src is Base64 ciphertext. A null result from Decrypt is returned as null.
            return rs == null ? null : Encoding.UTF8.GetString(rs);
        }

        public static async Task<string> DecryptToString(string key, string src)
        {
            // Decrypt decodes both the key and src from Base64, and a null result passes through
            // as null.
            var rs = await Decrypt(key, src);
            return rs == null ? null : Encoding.UTF8.GetString(rs);
        }

        public static async Task<string> DecryptToString(byte[] key, byte[] src)
        {
            var rs = await Decrypt(key, src);
            // The bytes are decoded as UTF-8, matching how the string Encrypt overloads encode
            // text.
            return rs == null ? null : Encoding.UTF8.GetString(rs);
        }

        public static async Task<string> DecryptToString(string key, byte[] src)
        {
            var rs = await Decrypt(key, src);
            return rs == null ? null : Encoding.UTF8.GetString(rs);
        }
    }
}
