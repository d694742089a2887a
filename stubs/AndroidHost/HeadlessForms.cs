// Stand-in Android host: initialises Xamarin.Forms without a platform renderer, through the public
// hooks Forms offers (Device.PlatformServices, Device.Info, an ISystemResourcesProvider). Every
// main-thread call goes to the phone's one UI thread (Xamarin.Essentials.MainThread).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Essentials = Xamarin.Essentials;

namespace AndroidHost
{
    public static class HeadlessForms
    {
        public static void Init(Action quit)
        {
            Device.PlatformServices = new PlatformServices(quit);
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        public class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
        {
            private static Essentials.DisplayInfo Display => Essentials.DeviceDisplay.MainDisplayInfo;

            public override Size PixelScreenSize => new Size(Display.Width, Display.Height);

            public override Size ScaledScreenSize => new Size(Display.Width / Display.Density, Display.Height / Display.Density);

            public override double ScalingFactor => Display.Density;
        }

        private class PhoneTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Essentials.MainThread.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient http = new HttpClient();
            private readonly Action quit;

            public PlatformServices(Action quit)
            {
                this.quit = quit;
            }

            public bool IsInvokeRequired => !Essentials.MainThread.IsMainThread;

            /// <summary>
            /// Always Light here, whereas Xamarin.Forms on Android reports the device's dark or
            /// light mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Essentials.MainThread.BeginInvokeOnMainThread(action);

            public Ticker CreateTicker() => new PhoneTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    default: return 18;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri);

            /// <summary>
            /// Throws here, whereas Xamarin.Forms on Android returns an isolated store for the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                throw new NotSupportedException("the stand-in phone has no isolated storage");
            }

            public void OpenUriAction(Uri uri) => Essentials.Browser.OpenAsync(uri.ToString(), Essentials.BrowserLaunchMode.External);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (timer != null && !callback())
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }), null, interval, interval);
            }

            public void QuitApplication() => quit();

            /// <summary>
            /// Views without a native renderer ask for what they request, or a finger's size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                double width = view.WidthRequest >= 0 ? view.WidthRequest : 48;
                double height = view.HeightRequest >= 0 ? view.HeightRequest : 48;
                return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(height, heightConstraint)));
            }
        }
    }
}
