// Device build of Xamarin.Essentials for the stand-in Android phone: secure storage, kept in the
// app-data folder (a file a key, as the phone keeps its encrypted preferences).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static string PathOf(string key)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "secure_storage");
            Directory.CreateDirectory(folder);
            string name = Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).Replace('/', '_');
            return Path.Combine(folder, name);
        }

        public static Task<string> GetAsync(string key)
        {
            string path = PathOf(key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            File.WriteAllText(PathOf(key), value, Encoding.UTF8);
            return Task.CompletedTask;
        }
    }
}
