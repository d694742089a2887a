/*
 * Static helpers for the client's local storage: they build paths under the platform's special
 * folders, read and write whole text or byte files, and keep a temp folder under
 * LocalApplicationData. GetFilePath joins a folder and a name, and Exists, the cache path and the
 * temp helpers build on it. The read and write helpers take full paths that the caller has already
 * built. A read of a missing file does not throw: the text reader returns an empty string and the
 * byte reader returns null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace com.weldavan.client
{
    public class FileUtils
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The name is joined to the folder's path, so a bare "a.txt" is looked up inside that
        /// folder.
        /// </summary>
        public static bool Exists(Environment.SpecialFolder folder, string filename)
        {
            string filepath = GetFilePath(folder, filename);
            return File.Exists(filepath);
        }

        public static void WriteTextFile(string filename, string fileContent)
        {
            File.WriteAllText(filename, fileContent);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the new bytes replace all of its old
        /// content.
        /// </summary>
        public static async Task SaveToFile(string filepath, byte[] fileContent)
        {
            using (var fileStream = new FileStream(filepath, FileMode.Create))
            {
                await fileStream.WriteAsync(fileContent, 0, fileContent.Length);
            }
        }

        public static string ReadTextFile(string filename)
        {
            if (File.Exists(filename))
            {
                return File.ReadAllText(filename);
            }
            return "";
        }

        public static async Task<byte[]> ReadFromFile(string filepath)
        {
            // buf stays null for a missing file. Otherwise it is replaced by the bytes collected
            // in the MemoryStream, so an empty file gives an empty array.
            byte[] buf = null;
            if (File.Exists(filepath))
            {
                using (var fileStream = new FileStream(filepath, System.IO.FileMode.Open))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        buf = new byte[1024];
                        int length = 0;
                        while ((length = await fileStream.ReadAsync(buf, 0, buf.Length)) > 0)
                        {
                            await ms.WriteAsync(buf, 0, length);
                        }
                        buf = ms.ToArray();
                    }
                }
            }
            return buf;
        }

        public static string GetFilePath(Environment.SpecialFolder folder, string filename)
        {
            return Path.Combine(Environment.GetFolderPath(folder), filename);
        }

        public static string GetInitCacheFilePath()
        {
            return GetFilePath(Environment.SpecialFolder.LocalApplicationData, "init__cache.txt");
        }

        public static string GetLogFilePath()
        {
            // Android uses LocalApplicationData and iOS uses MyDocuments. On any other platform
            // folder stays empty and the result is the relative path "logs".
            string folder = "";
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            } else if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            folder = Path.Combine(folder, "logs");
            return folder;
        }

        public static string GetFileExt(string filename)
        {
            // The extension keeps its dot and starts at the last dot: "a.tar.gz" gives ".gz", and
            // "README" gives an empty string.
            var pos = filename.LastIndexOf(".");
            if(pos>=0)
            {
                return filename.Substring(pos);
            }
            return "";
        }

        public static string GetTempFilePath(string filename)
        {
            // The folder is created on demand, so a caller can write to the returned path at once.
            // For "x.jpg" the result is LocalApplicationData joined with "temp/x.jpg".
            var tempDir = GetFilePath(Environment.SpecialFolder.LocalApplicationData, "temp");
            if(!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return GetFilePath(Environment.SpecialFolder.LocalApplicationData, "temp/"+filename);
        }

        public static void ClearTempFilePath()
        {
            // With an empty name this yields the temp folder itself, and it also creates that
            // folder if it is absent.
            string tempDir = GetTempFilePath("");
            if (Directory.Exists(tempDir))
            {
                var files = Directory.GetFiles(tempDir);
                foreach (var file in files)
                {
                    if (file != "." && file != "..")
                    {
                        // GetFiles returns full paths, and Path.Combine returns its second
                        // argument when that is rooted, so path is the file's own path. Only files
                        // directly in temp are deleted; subfolders are left.
                        var path = Path.Combine(tempDir, file);
                        File.Delete(path);
                        logger.Debug("delete " + path);
                    }
                }
            }
        }
    }
}
