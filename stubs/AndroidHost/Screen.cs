// Stand-in Android host: the phone's screen. It prints what the phone would show (pages the web
// view loads, scripts it runs, alerts, action sheets, title bar and view changes) and takes the
// user's answers to alerts and action sheets from the typed lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;

namespace AndroidHost
{
    public class Screen
    {
        private readonly HashSet<string> changes = new HashSet<string>();
        private string titleBar = "";

        public Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, async (page, args) =>
            {
                string buttons = args.Accept == null ? "1) " + args.Cancel : "1) " + args.Accept + " 2) " + args.Cancel;
                string answer = (await Platform.AskAsync("alert '" + args.Title + "': " + args.Message + " — " + buttons) ?? "").Trim();
                args.SetResult(args.Accept != null && (answer == "1" || answer == args.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, async (page, args) =>
            {
                // Only Buttons and Cancel are offered here. The phone's action sheet also shows
                // the Destruction button, but this stub leaves it out, so that button can never be
                // chosen.
                var buttons = args.Buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
                string list = string.Join(" ", buttons.Select((b, i) => (i + 1) + ") " + b));
                string answer = (await Platform.AskAsync("sheet '" + args.Title + "': " + list + (string.IsNullOrEmpty(args.Cancel) ? "" : " cancel) " + args.Cancel)) ?? "").Trim();
                int number;
                string chosen = int.TryParse(answer, out number) && number >= 1 && number <= buttons.Count ? buttons[number - 1]
                    : buttons.Contains(answer) ? answer : args.Cancel;
                args.SetResult(chosen);
            });
        }

        /// <summary>
        /// Puts a page on the screen: it gets its platform, the display's size, and its named views
        /// are watched.
        /// </summary>
        public void Show(Page page)
        {
            // each view gets its platform renderer, as on the phone
            page.IsPlatformEnabled = true;
            foreach (var view in Descendants(page).OfType<VisualElement>())
            {
                view.IsPlatformEnabled = true;
            }
            var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            page.Layout(new Rectangle(0, 0, display.Width / display.Density, display.Height / display.Density));
            var named = Named(page).ToList();
            var shown = named.Where(e => e is Layout && IsOnScreen(e)).Select(e => e.StyleId)
                .Concat(named.OfType<Label>().Where(IsOnScreen).Select(l => l.StyleId + " '" + l.Text + "'"));
            Platform.Show("[screen] " + page.GetType().Name + ": " + string.Join(", ", shown));
            foreach (var element in named)
            {
                element.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Text" || e.PropertyName == "IsVisible" || (e.PropertyName == "Source" && sender is Image))
                    {
                        Changed((VisualElement)sender, e.PropertyName);
                    }
                };
            }
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        private static IEnumerable<VisualElement> Named(Page page)
        {
            return Descendants(page).OfType<VisualElement>().Where(e => !string.IsNullOrEmpty(e.StyleId));
        }

        public static bool IsOnScreen(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        private void Changed(VisualElement element, string property)
        {
            lock (changes)
            {
                if (!changes.Add(element.StyleId + "\n" + property) || changes.Count > 1)
                {
                    return;
                }
            }
            // printed once the main thread has finished what changed the views
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => SynchronizationContext.Current.Post(_ => Flush(element), null));
        }

        private void Flush(VisualElement element)
        {
            List<string> changed;
            lock (changes)
            {
                changed = changes.ToList();
                changes.Clear();
            }
            var page = element.Parent;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            var views = page == null ? new List<VisualElement>() : Named((Page)page).ToList();
            foreach (var change in changed.OrderBy(c => c))
            {
                string[] parts = change.Split('\n');
                var view = views.FirstOrDefault(v => v.StyleId == parts[0]);
                if (view == null || parts[0].StartsWith("navigateBar") || parts[0] == "buttonBack" || parts[0] == "buttonShare")
                {
                    continue;
                }
                if (parts[1] == "IsVisible")
                {
                    Platform.Show("[view] " + parts[0] + (view.IsVisible ? " shown" : " hidden"));
                }
                else if (parts[1] == "Source")
                {
                    Platform.Show("[view] " + parts[0] + " image " + ((view as Image)?.Source as FileImageSource)?.File);
                }
                else if (IsOnScreen(view))
                {
                    Platform.Show("[view] " + parts[0] + " '" + (view as Label)?.Text + (view as Button)?.Text + "'");
                }
            }
            ShowTitleBar(views);
        }

        private void ShowTitleBar(List<VisualElement> views)
        {
            var bar = views.FirstOrDefault(v => v.StyleId == "navigateBar");
            if (bar == null)
            {
                return;
            }
            string now = "hidden";
            if (bar.IsVisible)
            {
                var title = (Label)views.First(v => v.StyleId == "navigateBarTitle");
                now = "'" + title.Text + "' color " + bar.BackgroundColor.ToHex()
                    + (views.First(v => v.StyleId == "buttonBack").IsVisible ? " back" : "")
                    + (views.First(v => v.StyleId == "buttonShare").IsVisible ? " share" : "");
            }
            if (now != titleBar)
            {
                titleBar = now;
                Platform.Show("[titlebar] " + now);
            }
        }
    }

    /// <summary>
    /// The Android web view behind a Forms WebView: it loads the pages the app or the user
    /// navigates to (printing each load), runs the scripts given to Eval (printing them), keeps the
    /// cookies set on it and the history GoBack walks.
    /// </summary>
    public class WebViewDriver
    {
        private readonly WebView view;
        private readonly List<string> history = new List<string>();
        private CookieContainer cookies = new CookieContainer();

        public WebViewDriver(WebView view)
        {
            this.view = view;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && view.Source is UrlWebViewSource source)
                {
                    Navigate(source.Url);
                }
                else if (e.PropertyName == WebView.CookiesProperty.PropertyName && view.Cookies != null)
                {
                    foreach (Cookie cookie in view.Cookies.GetAllCookies())
                    {
                        cookies.Add(cookie);
                    }
                }
            };
            // On the phone the script runs inside the loaded page. Here it is only printed and
            // never run, so no script can change the page.
            view.EvalRequested += (sender, e) => Platform.Show("[eval] " + e.Script);
            view.GoBackRequested += (sender, e) => GoBack();
        }

        public string CurrentUrl => history.LastOrDefault();

        public void ClearCookies()
        {
            cookies = new CookieContainer();
        }

        /// <summary>
        /// The page navigates to url: Navigating first, and the page loads unless it is cancelled.
        /// </summary>
        public void Navigate(string url)
        {
            if (Load(url, WebNavigationEvent.NewPage))
            {
                history.Add(url);
                Loaded(url, WebNavigationEvent.NewPage);
            }
        }

        private void GoBack()
        {
            if (history.Count > 1 && Load(history[history.Count - 2], WebNavigationEvent.Back))
            {
                history.RemoveAt(history.Count - 1);
                Loaded(history.Last(), WebNavigationEvent.Back);
            }
        }

        private bool Load(string url, WebNavigationEvent how)
        {
            var args = new WebNavigatingEventArgs(how, new UrlWebViewSource { Url = url }, url);
            view.SendNavigating(args);
            return !args.Cancel;
        }

        private void Loaded(string url, WebNavigationEvent how)
        {
            Uri uri;
            string sent = Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http") ? cookies.GetCookieHeader(uri) : "";
            // Nothing is fetched from the url. The load is only printed, together with the cookie
            // header the web view would send for it.
            Platform.Show("[page] " + url + (sent.Length > 0 ? " (cookie " + sent + ")" : ""));
            ((IWebViewController)view).CanGoBack = history.Count > 1;
            // Every load is reported as a success here. The Android renderer instead reports a
            // load that fails with a failure result.
            view.SendNavigated(new WebNavigatedEventArgs(how, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
        }
    }
}
