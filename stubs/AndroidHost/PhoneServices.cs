// Stand-in Android host: the platform services the Android head registers for lanmenia
// (ICommonService, IMessage, IOcrsdkService, ILogService), doing on this machine what the phone
// and the OCR SDK would do.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using com.weldavan.client;
using NLog;
using NLog.Config;
using Xamarin.Essentials;

namespace AndroidHost
{
    public class CommonService : ICommonService
    {
        private readonly Action quit;

        public CommonService(Action quit)
        {
            this.quit = quit;
        }

        /// <summary>
        /// Whether the `screenshot` line is allowed (the window's FLAG_SECURE is off).
        /// </summary>
        public bool ScreenCaptureAllowed { get; private set; } = true;

        /// <summary>
        /// Whether screenshots are being watched for (StartMonitorScreen was called).
        /// </summary>
        public bool MonitoringScreen { get; private set; }

        /// <summary>
        /// The web view whose cookies ClearCookies empties.
        /// </summary>
        public WebViewDriver WebView { get; set; }

        public bool CheckRoot() => Xamarin.Forms.RootCheck.RootCheck.Current.IsDeviceRooted();

        public string GetSystemName() => "Android";

        public string GetClientSign()
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(typeof(App).Assembly.Location)));
            }
        }

        public string GetClientId()
        {
            string path = FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "device_id");
            if (!File.Exists(path))
            {
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }
            return File.ReadAllText(path);
        }

        public void Quit()
        {
            Platform.Show("[app] quit");
            quit();
        }

        public void ClearCookies() => WebView?.ClearCookies();

        public void CloseSoftKeyboard() => Platform.Show("[keyboard] closed");

        public void SetWebViewDebug(bool IsDebugable) => Platform.Show("[webview] debugging " + (IsDebugable ? "on" : "off"));

        public void ExitFullScreen() => Platform.Show("[window] full screen off");

        public void StartMonitorScreen()
        {
            MonitoringScreen = true;
            Platform.Show("[window] watching for screenshots");
        }

        public void EnableScreenCapture()
        {
            if (!ScreenCaptureAllowed)
            {
                Platform.Show("[window] screen capture allowed");
            }
            ScreenCaptureAllowed = true;
        }

        public void DisableScreenCapture()
        {
            if (ScreenCaptureAllowed)
            {
                Platform.Show("[window] screen capture blocked");
            }
            ScreenCaptureAllowed = false;
        }
    }

    public class MessageService : IMessage
    {
        public void LongAlert(string message) => Platform.Show("[toast] " + message);

        public void ShortAlert(string message) => Platform.Show("[toast] " + message);
    }

    /// <summary>
    /// The OCR SDK's scan: the user answers with a card file, a JSON object of IdCardInfo's text
    /// fields and Photo1Path / Photo2Path (image files); an empty answer cancels the scan.
    /// </summary>
    public class OcrsdkService : IOcrsdkService
    {
        private class CardFile : IdCardInfo
        {
            public string Photo1Path { get; set; }
            public string Photo2Path { get; set; }
        }

        public async Task<IdCardScanResult> scanIdCard(bool scanOrPhone, bool showModeSwitch)
        {
            string answer = await Platform.AskAsync("ID card " + (scanOrPhone ? "scan" : "photo") + ": card file (JSON), empty to cancel");
            if (string.IsNullOrWhiteSpace(answer))
            {
                return new IdCardScanResult { IsSuccess = false, ErrorMsg = "用户取消" };
            }
            try
            {
                var card = JsonSerializer.Deserialize<CardFile>(File.ReadAllText(answer.Trim()));
                card.Photo1 = string.IsNullOrEmpty(card.Photo1Path) ? null : File.ReadAllBytes(card.Photo1Path);
                card.Photo2 = string.IsNullOrEmpty(card.Photo2Path) ? null : File.ReadAllBytes(card.Photo2Path);
                return new IdCardScanResult { IsSuccess = true, CardInfo = card };
            }
            catch (Exception e)
            {
                return new IdCardScanResult { IsSuccess = false, ErrorMsg = "识别失败: " + e.Message };
            }
        }
    }

    /// <summary>
    /// Loads the NLog configuration that lanmenia ships as its embedded resource
    /// "{assemblyName}.NLog.config", with the log folder set to FileUtils.GetLogFilePath().
    /// </summary>
    public class LogService : ILogService
    {
        public void Initialize(Assembly assembly, string assemblyName)
        {
            using (var stream = assembly.GetManifestResourceStream(assemblyName + ".NLog.config"))
            using (var reader = XmlReader.Create(stream))
            {
                var config = new XmlLoggingConfiguration(reader, null);
                config.Variables["logDir"] = FileUtils.GetLogFilePath();
                LogManager.Configuration = config;
            }
        }
    }
}
