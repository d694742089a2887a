// Stand-in for Xamarin.Forms.RootCheck (not served by NuGet here): the Android root check. It looks
// for Android's root signs (the su binary, the Superuser app) under the system folder, which
// Android names in ANDROID_ROOT.
using System;
using System.IO;
using System.Linq;

namespace Xamarin.Forms.RootCheck
{
    public class RootCheck
    {
        private static readonly string[] RootSigns =
        {
            "bin/su", "xbin/su", "sbin/su", "app/Superuser.apk", "app/SuperSU.apk", "xbin/daemonsu"
        };

        public static RootCheck Current { get; } = new RootCheck();

        public bool IsDeviceRooted()
        {
            string systemRoot = Environment.GetEnvironmentVariable("ANDROID_ROOT") ?? "/system";
            return RootSigns.Any(sign => File.Exists(Path.Combine(systemRoot, sign)));
        }
    }
}
