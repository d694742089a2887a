// Device build of Xamarin.Essentials for the stand-in Android phone: what the phone is. The
// display comes from the PHONE_DISPLAY setting ("WIDTHxHEIGHT@DENSITY", pixels), 1080x1920@3 when
// it is not set.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Xamarin.Essentials, which asks the device, this stub always reports an Android phone
    /// with a fixed model, OS version, app version and full internet access, offers only the
    /// Android and iOS platforms, and reads the display size from PHONE_DISPLAY, with no
    /// orientation, rotation or refresh rate.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string devicePlatform;

        private DevicePlatform(string devicePlatform)
        {
            this.devicePlatform = devicePlatform;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => devicePlatform == other.devicePlatform;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();

        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => "Stand-in Phone";

        public static string VersionString => "11";
    }

    public static class AppInfo
    {
        /// <summary>
        /// The versionName of the stand-in Android head's package.
        /// </summary>
        public static string VersionString => "1.0.0";
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("PHONE_DISPLAY");
                if (string.IsNullOrEmpty(setting))
                {
                    setting = "1080x1920@3";
                }
                string[] parts = setting.Split('x', '@');
                return new DisplayInfo(Parse(parts[0]), Parse(parts[1]), Parse(parts[2]));
            }
        }

        private static double Parse(string value) => double.Parse(value, CultureInfo.InvariantCulture);
    }
}
