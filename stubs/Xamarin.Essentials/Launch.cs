// Device build of Xamarin.Essentials for the stand-in Android phone: what the phone hands to other
// apps (browser, share sheet, dialer) is printed instead.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Xamarin.Essentials, which hands these requests to other apps, the browser, dialer and
    /// share calls here only print one line each and complete at once.
    /// </summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Platform.Show("[browser] " + launchMode + " " + uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Platform.Show("[dial] " + number);
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Platform.Show("[share] " + request.Title + ": " + (request.Text ?? "") + (request.Uri ?? ""));
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Platform.Show("[share] " + request.Title + ": file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
