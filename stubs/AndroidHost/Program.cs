// Stand-in Android host (the start of the app on this machine): plays the Android head, the device
// and the web view. It initialises Xamarin.Forms headless, registers the platform services the
// head registers, initialises logging, creates `new App()`, runs its lifecycle and reads typed
// lines (see README).
//
// Settings: --data DIR (the phone's storage, default ./phone-data), --display WxH@DENSITY
// (pixels), --certs DIR (the IMS certificate folder the fund server stand-in reads, default
// DIR/certs of --data),
// --config FILE (client config whose BaseConfig entries, e.g. ServerUrlList, are applied with
// SecurityStoreUtils.UpdateInitFile before the app starts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using com.weldavan.client;
using TouchTracking;
using TouchTracking.Forms;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;
using Essentials = Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;

namespace AndroidHost
{
    public static class Program
    {
        private static App app;
        private static Screen screen;
        private static CommonService common;
        private static readonly ManualResetEventSlim quit = new ManualResetEventSlim();

        public static int Main(string[] args)
        {
            var settings = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            string data = Path.GetFullPath(settings.GetValueOrDefault("data", "phone-data"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("HOME", data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(data, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(data, ".config"));
            Environment.SetEnvironmentVariable("ANDROID_ROOT", Path.Combine(data, "system"));
            Directory.CreateDirectory(Path.Combine(data, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            if (settings.ContainsKey("display"))
            {
                Environment.SetEnvironmentVariable("PHONE_DISPLAY", settings["display"]);
            }
            Environment.SetEnvironmentVariable("IMS_CERT_DIR", Path.GetFullPath(settings.GetValueOrDefault("certs", Path.Combine(data, "certs"))));

            // On a phone, the Android head starts in the activity's OnCreate on the UI thread;
            // here Main runs Start on Essentials' main thread and blocks until it finishes,
            // including the --config step.
            Essentials.MainThread.InvokeOnMainThreadAsync(() => Start(settings.GetValueOrDefault("config"))).Wait();

            var reader = new Thread(ReadLines) { IsBackground = true };
            reader.Start();
            quit.Wait();
            return 0;
        }

        private static async Task Start(string configFile)
        {
            HeadlessForms.Init(() => quit.Set());
            common = new CommonService(() => quit.Set());
            DependencyService.RegisterSingleton<ICommonService>(common);
            DependencyService.RegisterSingleton<IMessage>(new MessageService());
            DependencyService.RegisterSingleton<IOcrsdkService>(new OcrsdkService());
            DependencyService.RegisterSingleton<IImssdkService>(new ImssdkService());
            DependencyService.RegisterSingleton<ILogService>(new LogService());
            DependencyService.Get<ILogService>().Initialize(typeof(App).Assembly, "lanmenia");
            if (!string.IsNullOrEmpty(configFile))
            {
                await ApplyClientConfig(File.ReadAllText(configFile));
            }

            screen = new Screen();
            app = new App();
            Application.Current = app;
            app.ModalPushed += (sender, e) => screen.Show(e.Modal);
            app.ModalPopped += (sender, e) => Platform.Show("[screen] " + e.Modal.GetType().Name + " closed");
            var main = (NavigationPage)app.MainPage;
            common.WebView = new WebViewDriver(main.CurrentPage.FindByName<WebView>("webview"));
            screen.Show(main.CurrentPage);
            app.SendStart();
            main.SendAppearing();
        }

        /// <summary>
        /// Points the app at this machine: the config file's BaseConfig entries replace those of
        /// the same name in the init config the app would load (its cache, else the shipped one).
        /// </summary>
        private static async Task ApplyClientConfig(string json)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var setting = JsonSerializer.Deserialize<ClientConfigQueryResponse>(json, options);
            if (!await SecurityStoreUtils.LoadLocalInitFile())
            {
                await SecurityStoreUtils.LoadInitRes();
            }
            var config = GlobalData.Instance.InitConfig;
            var names = setting.BaseConfig.Select(n => n.Name).ToList();
            var merged = new ClientConfigQueryResponse
            {
                BaseConfig = config.BaseConfig.Where(n => !names.Contains(n.Name)).Concat(setting.BaseConfig).ToList(),
                ToolBarConfigList = config.ToolBarConfigList,
                OpenPageConfig = config.OpenPageConfig
            };
            await SecurityStoreUtils.UpdateInitFile(JsonSerializer.Serialize(merged));
        }

        private static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 && Platform.PendingQuestion == null)
                {
                    continue;
                }
                string typed = line;
                if (!Platform.Answer(typed))
                {
                    Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Type(typed);
                        }
                        catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is UriFormatException)
                        {
                            Platform.Show("[?] '" + typed + "' can't be done on this screen: " + e.Message);
                        }
                    });
                }
            }
            quit.Set();
        }

        private static Page TopPage
        {
            get
            {
                var main = (NavigationPage)app.MainPage;
                return main.Navigation.ModalStack.LastOrDefault() ?? main.CurrentPage;
            }
        }

        /// <summary>
        /// One typed line, on the main thread.
        /// </summary>
        private static void Type(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                // On a phone, leaving by the back key pauses the activity, and Forms then sends
                // Sleep; here nothing follows the printed line, so typing sleep is needed for
                // that.
                case "back":
                    var back = new BackKeyDownEvent();
                    MessagingCenter.Send<Page, BackKeyDownEvent>(TopPage, "OnBackKeyDown", back);
                    if (!back.Cancel)
                    {
                        Platform.Show("[back] not handled by the app: the phone goes to the home screen");
                    }
                    break;
                case "sleep":
                    app.SendSleep();
                    break;
                case "resume":
                    app.SendResume();
                    break;
                case "applink":
                    app.SendOnAppLinkRequestReceived(new Uri(rest));
                    break;
                case "screenshot":
                case "record":
                    Capture(words[0]);
                    break;
                case "touch":
                    Touch(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList());
                    break;
                case "swipe":
                    var carousel = Screen.Descendants(TopPage).OfType<CarouselViewControl>().First(Screen.IsOnScreen);
                    carousel.Position = int.Parse(rest);
                    break;
                case "tap":
                    Tap(rest);
                    break;
                default:
                    if (line.Contains("://"))
                    {
                        common.WebView.Navigate(line);
                    }
                    else
                    {
                        Platform.Show("[?] unknown line: " + line);
                    }
                    break;
            }
        }

        private static void Capture(string what)
        {
            if (!common.ScreenCaptureAllowed)
            {
                Platform.Show("[" + what + "] blocked: the app does not allow screen capture");
                return;
            }
            Platform.Show("[" + what + "] taken");
            if (common.MonitoringScreen)
            {
                MessagingCenter.Send<Page, NotificationEvent>(TopPage, what == "screenshot" ? "OnUserDidTakeScreenshot" : "OnCapturedDidChange", new NotificationEvent());
            }
        }

        /// <summary>
        /// A finger stroke over the gesture pad's points (1 to 9, row by row), at the places the pad
        /// draws them, given in the pad's own coordinates.
        /// </summary>
        private static void Touch(List<int> points)
        {
            // A phone's touch effect reports every finger movement, but here the effect gets one
            // Pressed at the first point, one Moved at each later point and one Released at the
            // last, at computed positions; a one-point stroke gives just Pressed then Released.
            var pad = Screen.Descendants(TopPage).OfType<Grid>().First(g => g.Effects.OfType<TouchEffect>().Any());
            var effect = pad.Effects.OfType<TouchEffect>().First();
            var canvas = pad.Children.OfType<SkiaSharp.Views.Forms.SKCanvasView>().First();
            double radius = Essentials.DeviceDisplay.MainDisplayInfo.Width / 16;
            for (int i = 0; i < points.Count; i++)
            {
                int row = (points[i] - 1) / 3, column = (points[i] - 1) % 3;
                double x = (radius * 4 + column * 4 * radius) * canvas.Width / canvas.CanvasSize.Width;
                double y = (radius * 3 + row * 4 * radius) * canvas.Height / canvas.CanvasSize.Height;
                var type = i == 0 ? TouchActionType.Pressed : TouchActionType.Moved;
                effect.OnTouchAction(pad, new TouchActionEventArgs(1, type, new TouchTrackingPoint((float)x, (float)y), true));
                if (i == points.Count - 1)
                {
                    effect.OnTouchAction(pad, new TouchActionEventArgs(1, TouchActionType.Released, new TouchTrackingPoint((float)x, (float)y), false));
                }
            }
        }

        /// <summary>
        /// Taps a view of the page on top, named by its x:Name or its text.
        /// </summary>
        private static void Tap(string name)
        {
            // A real touch on a Button also raises Pressed and Released, but SendClicked raises
            // only the click; tap recognizers get SendTapped with no touch at all.
            var view = Screen.Descendants(TopPage).OfType<View>()
                .FirstOrDefault(v => v.StyleId == name || (v as Button)?.Text == name);
            if (view == null || !Screen.IsOnScreen(view))
            {
                Platform.Show("[tap] no " + name + " on the screen");
            }
            else if (view is Button button)
            {
                ((IButtonController)button).SendClicked();
            }
            else if (view is ImageButton imageButton)
            {
                ((IButtonController)imageButton).SendClicked();
            }
            else
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    tap.SendTapped(view);
                }
            }
        }
    }
}
