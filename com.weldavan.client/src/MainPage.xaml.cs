using CarouselView.FormsPlugin.Abstractions;
using NLog;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using FFImageLoading.Forms;

namespace com.weldavan.client
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// NLog logger for this page; ChangeLog suspends or resumes NLog's LogManager as a whole,
        /// so this logger follows the same switch as every other NLog logger in the process.
        /// </summary>
        private readonly static NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Platform services resolved once in the constructor through DependencyService; the
        /// handlers below call them without null checks, so each interface needs a registered
        /// implementation.
        /// </summary>
        private ICommonService commonService;
        private IImssdkService imssdkService;
        private IOcrsdkService ocrsdkService;
        private IMessage messageService;
        /// <summary>
        /// Set by InitData just before the first redirect; the Navigated event (or PageReady) that
        /// follows marks initialization finished, tries ShowHome and clears the flag, so that
        /// hand-off happens once.
        /// </summary>
        private bool showHoming;
        /// <summary>
        /// View model bound to the guide carousel; the Count of its ItemsSource decides which
        /// position counts as the last guide page.
        /// </summary>
        private WelcomeViewModel _welcomeViewModel;

        /// <summary>
        /// Chosen once in the constructor from IsFirstRun: true shows the guide carousel, false the
        /// ad screen, and CloseWelcomeView uses it to decide which of the two to tear down.
        /// </summary>
        private bool showWelcome;
        /// <summary>
        /// Latch so that reaching the last guide page schedules the automatic go-home only once,
        /// even if the user swipes back and forth.
        /// </summary>
        private bool showGoHome;

        /// <summary>
        /// Latch for the one-time work done the first time a navigation URL contains the index
        /// path: imssdkService start, client info upload and screen monitoring.
        /// </summary>
        private bool clientInfoUploadFinished = false;

        /// <summary>
        /// Command most recently dispatched, overwritten at the start of every dispatch even when
        /// parsing failed and it is null. ClearGesturePassword and the modal-closed handler read
        /// its callback name and command type, so a gesture result goes to whichever command was
        /// dispatched last.
        /// </summary>
        private NativeCommand lastNativeCommand = null;
        /// <summary>
        /// Guards InitData so it runs only on the first Appearing event of this page.
        /// </summary>
        private bool inited = false;

        /// <summary>
        /// URL prefix that marks a bridge call from the page; a navigation starting with it is
        /// cancelled and its remainder parsed as a NativeCommand.
        /// </summary>
        private string nativeSchema = "ccbfundapp://";

        bool firstShow = true;
        /// <summary>
        /// welcomeFinished and userShowHome are the two user-side conditions that ShowHome and
        /// NotifyPageResume check alongside GlobalData.Instance.InitFinished. The ad path sets
        /// welcomeFinished at once and userShowHome when the countdown ends; the guide path sets
        /// userShowHome at once and welcomeFinished when the user goes home.
        /// </summary>
        bool welcomeFinished = false;
        bool userShowHome = false;

        /// <summary>
        /// Toolbar entry from the init config matching the current URL, or null when the native
        /// title bar is hidden; RefreshTitleBarByUrl picks it and RefreshTitleBar renders it.
        /// </summary>
        ClientToolBarView navigateBarConfig;
        /// <summary>
        /// URL of the latest navigation, recorded by RefreshTitleBarByUrl; it decides whether
        /// bridge calls are allowed, what the back button does and whether an ad tap can redirect
        /// immediately.
        /// </summary>
        string lastVisitUrl = "";
        /// <summary>
        /// Raised by ClientVersionVerify for the whole server check, so the ad countdown does not
        /// count down while the client is still talking to servers.
        /// </summary>
        bool pauseTime = false;

        /// <summary>
        /// Seconds left on the ad countdown; the timer in ShowAdView decrements it once per
        /// unpaused second and forces the home view when it reaches 0.
        /// </summary>
        int timeCount = 5;
        /// <summary>
        /// Set when the user taps the ad; InitData reads it when choosing the first page, so a tap
        /// before the first redirect sends the WebView to the ad's jump URL instead of the index.
        /// </summary>
        bool jumpToAd = false;

        public MainPage()
        {
            // XAML elements such as welcomeLayout, adLayout and webview only exist after this
            // call, so it has to come before ShowWelcomeView or ShowAdView.
            InitializeComponent();
            // Applies the stored log switch before any other work so early constructor messages
            // already obey it.
            ChangeLog(GlobalData.Instance.AllowLog);

            commonService = DependencyService.Get<ICommonService>();
            imssdkService = DependencyService.Get<IImssdkService>();
            ocrsdkService = DependencyService.Get<IOcrsdkService>();
            messageService = DependencyService.Get<IMessage>();

            // First run here means no marker file exists for the current client version, so moving
            // to a new version shows the guide again.
            showWelcome = IsFirstRun();
            if (showWelcome)
            {
                ShowWelcomeView();
            }
            else
            {
                ShowAdView();
            }

            // Platform code publishes hardware back-key events through MessagingCenter; setting
            // Cancel to true tells the publisher the key was consumed by web navigation.
            MessagingCenter.Subscribe<Page, BackKeyDownEvent>(this, "OnBackKeyDown", (page, args) =>
            {
                args.Cancel = this.OnBackKeyDown();
            });

            MessagingCenter.Subscribe<Page, NotificationEvent>(this, "OnUserDidTakeScreenshot", (page, args) =>
            {
                // Screenshot and recording notifications can arrive off the UI thread, so the
                // toast is posted to the main thread; the recording handler below follows the same
                // pattern.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    messageService.ShortAlert("当前屏幕可能已被截取，请注意！");
                });
            });

            MessagingCenter.Subscribe<Page, NotificationEvent>(this, "OnCapturedDidChange", (page, args) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    messageService.ShortAlert("当前屏幕可能正被录制，请注意！");
                });
            });

            
            // The root check is best effort: any exception is logged and construction continues,
            // and the warning alert is not awaited, so the page keeps loading behind it.
            try
            {
                if (Xamarin.Forms.RootCheck.RootCheck.Current.IsDeviceRooted())
                {
                    this.DisplayAlert("警告信息", "你的手机有越狱安全风险，请注意！", "确定");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "check root error: ");
            }
            
        }

        protected override bool OnBackButtonPressed()
        {
            // If GoPrePage handled back inside the WebView, returning true consumes the press;
            // otherwise the default page behaviour applies.
            var ret = GoPrePage();
            if (ret == true) return true;

            return base.OnBackButtonPressed();
        }

        private bool OnBackKeyDown()
        {
            // Same decision as OnBackButtonPressed for the MessagingCenter route; the returned
            // value becomes the event's Cancel flag.
            logger.Debug("OnBackKeyDown");
            var ret = GoPrePage();
            if (ret)
            {
                return true;
            }
            return false;
        }
        private bool IsFirstRun()
        {
            // The marker name embeds the version, so version X checks for Client_X.txt; InitData
            // writes that file after its first redirect and ResetEnvironment deletes it, which
            // makes the next start a first run again.
            string filename = "Client_" + GlobalData.Instance.GetClientVersion() + ".txt";
            var filepath = FileUtils.Exists(Environment.SpecialFolder.LocalApplicationData, filename);
            if (filepath == false)
            {
                return true;
            }
            return false;
        }

        private void SetRunVersion(string runVersion)
        {
            // The SecureStorage write is started but not awaited, so ShowWelcomeView carries on
            // before it completes and any failure surfaces only on the discarded task.
            SecureStorage.SetAsync("runVersion", runVersion);
        }

        void Handle_PositionSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            CarouselViewControl carousel = (CarouselViewControl)sender;
            // Only logs the selected carousel item; the go-home logic lives in the
            // PositionSelectedCommand set up in ShowWelcomeView.
            logger.Debug(carousel.SelectedItem);
        }

        private async void webview_Navigating(object sender, WebNavigatingEventArgs e)
        {

            // Checks run in a fixed order and the first matching branch wins: blank pages are
            // ignored, bridge URLs become native calls, transfer URLs are rewritten, system-opened
            // patterns go to the external browser, and anything else is treated as a normal page
            // load.
            logger.Debug("navigating: " + e.Url);
            if (!string.IsNullOrEmpty(e.Url))
            {
                // about:blank returns before the index check below, so a blank load never triggers
                // the one-time setup.
                if (e.Url == "about:blank")
                {
                    return;
                }
                if (e.Url.StartsWith(nativeSchema))
                {
                    // An async void handler returns to the WebView at its first await, so Cancel
                    // must be set before awaiting the command; the WebView then never tries to
                    // load the custom scheme.
                    e.Cancel = true;
                    await CallNativeMethod(e.Url);
                }
                else if (GlobalData.Instance.InitConfig.NeedTransferUrl && e.Url.StartsWith(GlobalData.Instance.InitConfig.TransferUrl))
                {
                    // String.Replace swaps every occurrence of the transfer prefix, e.g. with
                    // TransferUrl T and PageUrlPrefix P, T/a/b.html becomes P/a/b.html; the
                    // rewritten address is loaded through PageRedirect and the original navigation
                    // is cancelled.
                    var newurl = e.Url.Replace(GlobalData.Instance.InitConfig.TransferUrl, GlobalData.Instance.PageUrlPrefix);
                    logger.Debug("tranurl [" + e.Url + "]=>[" + newurl + "]");
                    this.PageRedirect(newurl);
                    e.Cancel = true;
                }
                else if (NeedOpenBySystem(e.Url))
                {
                    await Browser.OpenAsync(e.Url, BrowserLaunchMode.External);
                    e.Cancel = true;
                }
                else
                {
                    RefreshTitleBarByUrl(e.Url);

                    // Ordinary page loads switch screen capture back on; a page that wants it
                    // blocked sends disableScreenCapture after it loads.
                    commonService.EnableScreenCapture();
                }
                // IndexOf accepts any URL containing the index path, including ones with query
                // strings or fragments; the latch makes this run once per page lifetime, and it
                // runs even when a branch above cancelled the navigation.
                if (!clientInfoUploadFinished && e.Url.IndexOf(GlobalData.IndexUrl) >= 0)
                {
                    clientInfoUploadFinished = true;
                    // initImsSdk works in the background and ClientInfoUpload is not awaited, so
                    // commands arriving right after the first index load may still see
                    // SupportImssdk false.
                    initImsSdk();
                    ClientInfoUpload();
                    commonService.StartMonitorScreen();
                }
            }
        }

        private async Task CallNativeMethod(string url)
        {
            // Ordinal comparison strips the scheme exactly as typed; the remaining text is what
            // NativeCommand.parseCommand receives.
            if(url.StartsWith(nativeSchema, StringComparison.Ordinal))
            {
                url = url.Substring(nativeSchema.Length);
            }
            NativeCommand cmd = NativeCommand.parseCommand(url);
            await CallNativeMethodWithParam(cmd);
        }

        private async Task CallNativeMethodWithParam(NativeCommand command)
        {
            // Stored before the null check, so a URL that fails to parse still replaces the
            // previous command.
            lastNativeCommand = command;
            if (command == null) return;

            // Bridge calls are honoured only while the last visited URL passes IsPageUrl;
            // otherwise the call is logged as denied and no callback fires, so the page gets no
            // reply at all.
            if (GlobalData.Instance.IsPageUrl(lastVisitUrl))
            {
                // The parameter dump is built only when debug logging is on. Values whose names
                // are password, signIdKey or listed in the comma-separated safeField parameter are
                // printed as ****, both at top level and inside the URL-encoded data parameter.
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("call nativeMethod: " + command.Command.ToString() + "from " + lastVisitUrl);
                    string pre = "    ";
                    string safeField = command.GetStringParamValue("safeField", "");
                    string[] splitSafeField = safeField.Split(new char[] { ',' });
                    // Example: safeField idNo,mobile gives the masked names password, signIdKey,
                    // idNo and mobile; the ContainsKey check skips repeats, which Dictionary.Add
                    // would otherwise reject with an exception.
                    Dictionary<string, string> MarkKeyNames = new Dictionary<string, string>();
                    MarkKeyNames.Add("password", "");
                    MarkKeyNames.Add("signIdKey", "");
                    foreach (string safeField1 in splitSafeField)
                    {
                        if (MarkKeyNames.ContainsKey(safeField1)) continue;
                        MarkKeyNames.Add(safeField1, safeField1);
                    }
                    foreach (KeyValuePair<string, string> pair in command.Params)
                    {
                        // The data parameter holds its own key=value pairs, so it is parsed again
                        // and each inner key is masked by the same names.
                        if (pair.Key == "data")
                        {
                            logger.Debug(pre + pair.Key + " with param");
                            var data = NativeCommand.parseUrlData(pair.Value, false);
                            foreach (KeyValuePair<string, string> pair1 in data)
                            {
                                if (MarkKeyNames.ContainsKey(pair1.Key))
                                {
                                    logger.Debug(pre + "    " + pair1.Key + "=****");
                                }
                                else
                                {
                                    logger.Debug(pre + "    " + pair1.Key + "=" + pair1.Value);
                                }
                            }
                        }
                        else
                        {
                            if (MarkKeyNames.ContainsKey(pair.Key))
                            {
                                logger.Debug(pre + pair.Key + "=****");
                            }
                            else
                            {
                                logger.Debug(pre + pair.Key + "=" + pair.Value);
                            }
                        }
                    }
                    logger.Debug("call nativeMethod: =========");
                }
            }
            else
            {
                logger.Warn("deny call nativeMethod: " + command.Command.ToString() + "from " + lastVisitUrl);
                return;
            }

            // Command types without a case here are accepted and then dropped without any
            // callback.
            switch (command.Command)
            {
                case NativeCommand.CommandType.quryGesturePassword:
                    await QuryGesturePassword(command);
                    break;
                case NativeCommand.CommandType.setGesturePassword:
                    await SetGesturePassword(command);
                    break;
                case NativeCommand.CommandType.clientVerify:
                    await ClientVerify(command);
                    break;
                case NativeCommand.CommandType.checkGesturePassword:
                    await checkGesturePassword(command);
                    break;
                case NativeCommand.CommandType.clearGesturePassword:
                    await ClearGesturePassword(command);
                    break;
                case NativeCommand.CommandType.agreePrivacyAgreement:
                    await AgreePrivacyAgreement(command);
                    break;
                case NativeCommand.CommandType.dataRequest:
                    await DataRequest(command);
                    break;
                case NativeCommand.CommandType.pageRedirect:
                    PageRedirect(command);
                    break;
                case NativeCommand.CommandType.saveData:
                    await SaveData(command);
                    break;
                case NativeCommand.CommandType.readData:
                    await ReadData(command);
                    break;
                case NativeCommand.CommandType.saveSessionData:
                    SaveSessionData(command);
                    break;
                case NativeCommand.CommandType.readSessionData:
                    ReadSessionData(command);
                    break;
                case NativeCommand.CommandType.log:
                    Log(command);
                    break;
                case NativeCommand.CommandType.logEnable:
                    await LogEnable(command);
                    break;
                case NativeCommand.CommandType.supportCommand:
                    SupportCommand(command);
                    break;
                case NativeCommand.CommandType.resetEnvironment:
                    ResetEnvironment(command);
                    break;
                case NativeCommand.CommandType.isProduct:
                    IsProduct(command);
                    break;
                case NativeCommand.CommandType.scanIdCard:
                    await ScanIdCard(command);
                    break;
                case NativeCommand.CommandType.readFileContent:
                    await ReadFileContent(command);
                    break;
                case NativeCommand.CommandType.readImageThumbnail:
                    await ReadImageThumbnail(command);
                    break;
                case NativeCommand.CommandType.filePicker:
                    await LocalFilePicker(command);
                    break;
                case NativeCommand.CommandType.mediaPicker:
                    await LocalMediaPicker(command);
                    break;
                case NativeCommand.CommandType.share:
                    await LocalShare(command);
                    break;
                case NativeCommand.CommandType.dropdownSelect:
                    await LocalDropdownSelect(command);
                    break;
                case NativeCommand.CommandType.logfileList:
                    await logfileList(command);
                    break;
                case NativeCommand.CommandType.tel:
                    await tel(command);
                    break;
                case NativeCommand.CommandType.openUrl:
                    await openUrl(command);
                    break;
                case NativeCommand.CommandType.enableScreenCapture:
                    await enableScreenCapture(command);
                    break;
                case NativeCommand.CommandType.disableScreenCapture:
                    await disableScreenCapture(command);
                    break;
            }
        }

        private async Task disableScreenCapture(NativeCommand command)
        {
            try
            {
                // Failures from the platform service are logged only; the page's callback is still
                // invoked with no arguments, so it cannot tell whether capture was actually
                // blocked.
                commonService.DisableScreenCapture();
            }
            catch (Exception e)
            {
                logger.Error(e, "disableScreenCapture " + e.Message);
            }
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "()";
                Eval(js);
            }
        }

        private async Task enableScreenCapture(NativeCommand command)
        {
            try
            {
                // Mirror of disableScreenCapture: errors are logged and the argument-less callback
                // runs either way.
                commonService.EnableScreenCapture();
            }
            catch (Exception e)
            {
                logger.Error(e, "enableScreenCapture " + e.Message);
            }
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "()";
                Eval(js);
            }
        }

        private void webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            logger.Debug("navigated: " + e.Url);
            // The first page load after InitData's redirect completes initialization: InitFinished
            // is set, the flag is cleared so later loads skip this, and ShowHome reveals the web
            // view if the user-side conditions already hold.
            if (showHoming)
            {
                GlobalData.Instance.InitFinished = true;
                showHoming = false;
                ShowHome();
            }
            if (!string.IsNullOrEmpty(e.Url))
            {
                if (e.Url == "about:blank")
                {
                    return;
                }
                // Title bar and lastVisitUrl are refreshed again once the load finishes, so a
                // final URL that differs from the requested one is reflected.
                RefreshTitleBarByUrl(e.Url);
            }
        }

        private async void ShowAdView()
        {
            // Ad path: welcomeFinished is set immediately because there is no guide to finish,
            // leaving the countdown or a tap to supply userShowHome.
            adLayout.IsVisible = true;
            welcomeFinished = true;


            // Device.StartTimer calls back every second while the callback returns true. With
            // timeCount 5 and no pause the label shows 4, 3, 2, 1, 0 and home is forced on the
            // fifth tick; each paused second during the server check adds one second.
            Device.StartTimer(new TimeSpan(0, 0, 1), () => {

                if (!pauseTime)
                {
                    timeCount--;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (GlobalData.Instance.InitFinished)
                        {
                            // The skip wording appears only once initialization has finished; a
                            // press before then only records the request, and home appears when
                            // initialization completes.
                            buttonGoHome.Text = "跳过 " + timeCount.ToString();
                        }
                        else
                        {
                            buttonGoHome.Text = timeCount.ToString() ?? "";
                        }
                        if (!buttonGoHome.IsVisible)
                        {
                            buttonGoHome.IsVisible = true;
                        }
                    });
                }

                // The timer stops at 0 whether or not ShowHome succeeds; if initialization is
                // still running, userShowHome is now set and the later Navigated or PageReady call
                // to ShowHome opens the home view.
                if (timeCount == 0)
                {
                    userShowHome = true;
                    ShowHome();
                    return false;
                }
                return true;
            });
        }

        private async Task ShowHome()
        {
            // All three conditions must hold; ShowHome is called from the ad timer, the go-home
            // button, webview_Navigated and PageReady, and only a call that finds all three true
            // does the work, so whichever event comes last opens the home view. Each such call
            // repeats the close and the config query.
            if (welcomeFinished && userShowHome && GlobalData.Instance.InitFinished)
            {
                CloseWelcomeView();
                ClientConfigQuery();
            }
        }

        private void CloseWelcomeView()
        {
            // Runs on the main thread because it changes layout visibility and window settings.
            MainThread.BeginInvokeOnMainThread(() => {
                mainLayout.IsVisible = true;

                // The guide layout is removed from its parent StackLayout rather than hidden,
                // releasing the carousel and its images; the cast requires the parent to be a
                // StackLayout. The ad layout is only hidden.
                if (showWelcome)
                {
                    var p = (StackLayout)this.welcomeLayout.Parent;
                    p.Children.Remove(this.welcomeLayout);
                }
                else
                {
                    adLayout.IsVisible = false;
                }
                // Once the web content is shown, the page respects the iOS safe area, leaves full
                // screen, and on Android resizes the window for the soft keyboard so inputs in the
                // web page stay visible.
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                commonService.ExitFullScreen();
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
                // SystemReady is set only after the web layout is visible.
                GlobalData.Instance.SystemReady = true;
            }); 
        }

        private void ShowWelcomeView()
        {
            // Stores the running version and marks userShowHome at once; on this path home waits
            // for welcomeFinished, which only ButtonGoHome_Clicked sets.
            this.SetRunVersion(GlobalData.Instance.GetClientVersion());
            this.userShowHome = true;

            this.welcomeLayout.IsVisible = true;
            // The carousel's ItemsSource and PositionSelectedCommand are bound to the view model
            // properties, then the command object is also assigned directly on the control.
            welcomeView.BindingContext = _welcomeViewModel = new WelcomeViewModel();
            welcomeView.SetBinding(CarouselViewControl.ItemsSourceProperty, "ItemsSource");
            welcomeView.SetBinding(CarouselViewControl.PositionSelectedCommandProperty, "PositionSelectedCommand");
            welcomeView.PositionSelectedCommand = new Command<PositionSelectedEventArgs>(async e =>
            {
                logger.Debug("Position " + e.NewValue + " selected.");
                // With the four guide images the last index is 3; reaching it the first time
                // starts a one-shot one-second timer (the callback returns false) that presses the
                // go-home button programmatically.
                if (!showGoHome && e.NewValue == (this._welcomeViewModel.ItemsSource.Count - 1))
                {
                    showGoHome = true;
                    Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                        ButtonGoHome_Clicked(null, null);
                        return false;
                    });
                }
            });
            var guideImages = new ObservableCollection<View>
            {
                new CachedImage { DownsampleToViewSize=true, Source = "guide_01.png",Aspect=Aspect.Fill},
                new CachedImage { DownsampleToViewSize=true, Source = "guide_02.png",Aspect=Aspect.Fill},
                new CachedImage { DownsampleToViewSize=true, Source = "guide_03.png",Aspect=Aspect.Fill},
                new CachedImage { DownsampleToViewSize=true, Source = "guide_04.png",Aspect=Aspect.Fill}
            };
            // Guide images are set on the view model after the bindings, and the last-page check
            // above reads this same collection's Count.
            this._welcomeViewModel.ItemsSource = guideImages;

        }
        private async void ButtonGoHome_Clicked(object sender, EventArgs e)
        {
            // User-driven exit from the guide or ad: both user-side flags are set, so home opens
            // now if initialization finished, or at the first completed page load otherwise.
            logger.Debug("GoHome!");
            this.userShowHome = true;
            this.welcomeFinished = true;
            await this.goHome();

        }

        private void ButtonResetEnvironment_Clicked(object sender, EventArgs e)
        {
            // Passes a null command, which ResetEnvironment accepts by skipping its callback; the
            // files are removed but the running page state is left as is.
            logger.Debug("Clear Environment!");
            ResetEnvironment(null);
        }

        private async Task goHome()
        {
            await ShowHome();
            return;
        }

        private static double getWidth(RelativeLayout parent, View view)
        {
            // Returns -1 for a null view; otherwise the view's requested width when measured
            // against the parent's current size. getHeight follows the same rule for height.
            if (view == null) return -1;
            return view.Measure(parent.Width, parent.Height).Request.Width;
        }

        private static double getHeight(RelativeLayout parent, View view)
        {
            if (view == null) return -1;
            return view.Measure(parent.Width, parent.Height).Request.Height;
        }



        private string GetEnvironmentFilePath()
        {
            // Path of the environment selection file under LocalApplicationData;
            // DeleteEnvironmentFile removes it on reset.
            string filepath = FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "environment.txt");
            return filepath;
        }



        private void DeleteEnvironmentFile()
        {
            string environmentFilePath = GetEnvironmentFilePath();
            // Deleting only when present keeps reset quiet when the file was never written.
            if (File.Exists(environmentFilePath))
            {
                File.Delete(environmentFilePath);
                logger.Debug("delete environment file.");
            }
        }

        //选择环境配置

        private async Task ChooseEnvironment()
        {

            // The environment is fixed to one named configuration and the runtime server list is
            // seeded with its URL prefixes; ClientVersionVerify later clears and rebuilds that
            // list with configured channels first.
            GlobalData.Instance.Environment = RuntimeEnvironment.GetInstance("建信生产");

            GlobalData.Instance.RuntimeServerUrlsClear();
            foreach(var n in GlobalData.Instance.Environment.ServerUrlPrefix)
            {
                GlobalData.Instance.RuntimeServerUrlsAdd(n.Name, n.Value);
            }

        }

        private void CheckAdImage()
        {
            // Only an ad image already cached by an earlier ClientConfigQuery is shown, so a newly
            // configured ad image appears from the launch after it is downloaded. The source is
            // assigned on the main thread because this runs inside InitData's background task.
            if(GlobalData.Instance.InitConfig.OpenPageConfig != null && !string.IsNullOrEmpty(GlobalData.Instance.InitConfig.OpenPageConfig.ImgUrl))
            {
                string localFile = GetLocalAdImgFileName(GlobalData.Instance.InitConfig.OpenPageConfig.ImgUrl);
                if (File.Exists(localFile))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        this.adImage.Source = ImageSource.FromFile(localFile);
                    });

                }
            }
        }

        private bool IsLoggerEnable()
        {
            // Reports the flag rather than NLog's own state, so LogEnable echoes the requested
            // setting.
            return GlobalData.Instance.AllowLog;
        }

        private async Task LogStart()
        {
            //设置是否打印日志
            ChangeLog(GlobalData.Instance.AllowLog);
        }

        private void LogStop()
        {
            ChangeLog(false);
        }

        private void initImsSdk()
        {
            // SDK logging is always off here. The initialization runs on a thread-pool task that
            // is not awaited; SupportImssdk becomes true only when the returned message is null or
            // empty, and until then DataRequest downgrades sign type 3 to 1.
            var enableSdkLog = false;
            Task.Run(async () =>
            {
                string msg = await imssdkService.Initialization(GlobalData.Instance.Environment.ImsServerUrl, GlobalData.Instance.Environment.ImsPort, GlobalData.Instance.Environment.SslCertContent, enableSdkLog);
                GlobalData.Instance.SupportImssdk = (string.IsNullOrEmpty(msg));
                return;
            });
        }

        private async Task InitData()
        {

            // The environment must be chosen first because the initialization below and
            // ClientVersionVerify read GlobalData.Instance.Environment.
            await ChooseEnvironment();

            // The rest runs on a thread-pool thread and ContentPage_Appearing awaits it, so the
            // first redirect has been issued by the time that handler finishes.
            await Task.Run(async () => {

                FileUtils.ClearTempFilePath();
                GlobalData.Instance.MemoryDataSecurityKey = SecurityUtils.GenerateKey();

                // LoadInitRes runs only when LoadLocalInitFile returned false.
                bool newProgram = await SecurityStoreUtils.LoadLocalInitFile();

                if(!newProgram)
                {
                    await SecurityStoreUtils.LoadInitRes();
                }

                CheckAdImage();

                // Stored data keys are read only if a client version was saved before; on a fresh
                // install both stay empty and are generated and saved below. Each key is created
                // once and reused on later launches.
                var savedClientVersion = await SecurityStoreUtils.ReadClientVersion();
                var localDataKey = "";
                var externalDataKey = "";
                if (!string.IsNullOrEmpty(savedClientVersion))
                {
                    localDataKey = await SecurityStoreUtils.ReadLocalDataKey();
                    externalDataKey = await SecurityStoreUtils.ReadExternalDataKey();
                }
                var currClientVersion = GlobalData.Instance.GetClientVersion();
                // The saved version is rewritten only when it differs, e.g. after an upgrade; the
                // data keys read above stay as they are.
                if (!currClientVersion.Equals(savedClientVersion))
                {
                    await SecurityStoreUtils.SaveClientVersion(currClientVersion);
                }
                if(string.IsNullOrEmpty(localDataKey))
                {
                    localDataKey = SecurityUtils.GenerateKey();
                    await SecurityStoreUtils.SaveLocalDataKey(localDataKey);
                }

                if(string.IsNullOrEmpty(externalDataKey))
                {
                    externalDataKey = SecurityUtils.GenerateKey();
                    await SecurityStoreUtils.SaveExternalDataKey(externalDataKey);
                }

                // The client id comes from the platform service once and is persisted, so later
                // launches reuse the stored value.
                var clientId = await SecurityStoreUtils.ReadClientID();
                if (string.IsNullOrEmpty(clientId))
                {
                    clientId = commonService.GetClientId();
                    await SecurityStoreUtils.SaveClientID(clientId);
                }
                GlobalData.Instance.ClientId = clientId;


                // Computed once per process: the platform sign, client type, client version and
                // default sign key are joined with underscores, e.g. S_T_V_K, and hashed with
                // Utils.GetMD5Hash; ClientVersionVerify sends the result as clientSign.
                if(string.IsNullOrEmpty(GlobalData.Instance.ClientSign))
                {
                    var cs = commonService.GetClientSign();
                    cs = cs + "_" + GlobalData.Instance.GetClientType() + "_" + GlobalData.Instance.GetClientVersion() + "_" + GlobalData.Instance.GetDefaultSignKey();
                    GlobalData.Instance.ClientSign = Utils.GetMD5Hash(cs);
                    logger.Debug("clientSign:[" + GlobalData.Instance.ClientSign + "]");
                }
                
                // Runtime data must be loaded before the agreement-version comparison below, and
                // the log switch is reapplied because the loaded data may have changed it.
                await SecurityStoreUtils.ReadRuntimeData();
                logger.Debug("read runtime Data finished");
                await LogStart();
                // Blocks until some server accepts the client (or the app quits), so the keys and
                // server prefix the first page relies on are in place before redirecting.
                await ClientVersionVerify(true);


                var redirectUrl = "";
                // Example: config agreement version 3 against stored 2 opens the privacy page,
                // whose ?t= tick value makes each request URL distinct; AgreePrivacyAgreement
                // later stores 3 and goes to the index.
                if (GlobalData.Instance.InitConfig.AgreenmentVersion > GlobalData.Instance.RuntimeDatas.AgreenmentVersion)
                {
                    redirectUrl = GlobalData.Instance.PageUrlPrefix + GlobalData.PrivacyProtocolUrl + "?t=" + DateTime.Now.Ticks.ToString();
                }
                else
                {
                    redirectUrl = GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl;
                    // With no pending app link the index is used unless the ad was tapped and a
                    // jump URL is configured. A pending app link wins and is cleared so it is
                    // opened only once.
                    if(string.IsNullOrEmpty(GlobalData.Instance.AppLinkUrl))
                    {
                        if(jumpToAd && GlobalData.Instance.InitConfig.OpenPageConfig != null && !string.IsNullOrEmpty(GlobalData.Instance.InitConfig.OpenPageConfig.JumpUrl))
                        {
                            redirectUrl = GlobalData.Instance.InitConfig.OpenPageConfig.JumpUrl;
                        }

                    }
                    else
                    {
                        redirectUrl = GlobalData.Instance.AppLinkUrl;
                        GlobalData.Instance.AppLinkUrl = null;
                        
                    }
                }
                // Set before the redirect so the Navigated event of this very load finishes
                // initialization.
                showHoming = true;
                PageRedirect(redirectUrl);

                // The version marker is written last, so IsFirstRun returns false on the next
                // launch only if initialization reached this point.
                string localClientFile = FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "Client_" + GlobalData.Instance.GetClientVersion() + ".txt");
                if (!File.Exists(localClientFile))
                {
                    FileUtils.WriteTextFile(localClientFile, "");
                }

            });
        }

        private void ChangeLog(bool enableLog)
        {
            // NLog counts suspensions, so SuspendLogging is called only while logging is still
            // enabled; repeated disable requests then do not stack.
            if (enableLog)
            {
                LogManager.ResumeLogging();
            }
            else if (LogManager.IsLoggingEnabled())
            {
                LogManager.SuspendLogging();
            }
            return;
        }

        private async Task ClientVerify(NativeCommand command)
        {
            // Re-runs the full handshake including any update prompt, then reports true once it
            // returns; the page learns that verification finished, not its details.
            await ClientVersionVerify(true);
            string js = command.CallBack + "(true)";
            Eval(js);
        }

        private void fillClientInfo(ClientInfo ci)
        {
            // Fills the fixed p1..p18 slots; empty slots are still sent by ClientInfoUpload. p11
            // is the screen size in pixels as width*height, e.g. 1080*2340, and p12 is local time
            // in .NET ticks, not a Unix timestamp.
            ci.p1 = GlobalData.Instance.GetTeltevanClientType();
            ci.p2 = "weldavan";
            ci.p3 = GlobalData.Instance.ClientId;
            ci.p4 = GlobalData.Instance.GetClientVersion();
            ci.p5 = DeviceInfo.Model;
            ci.p6 = DeviceInfo.Platform.ToString();
            ci.p7 = DeviceInfo.VersionString;
            ci.p8 = Connectivity.NetworkAccess.ToString();
            ci.p9 = "";
            ci.p10 = "";
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            ci.p11 = displayInfo.Width.ToString() + "*" + displayInfo.Height.ToString();
            ci.p12 = DateTime.Now.Ticks.ToString();
            ci.p13 = GlobalData.Instance.ClientSign;
            ci.p14 = "";
            ci.p15 = "";
            ci.p16 = "";
            ci.p17 = "";
            ci.p18 = "";
        }

        private string GetSignText(Dictionary<string, string> inputData)
        {
            // Keys whose values are null or empty are skipped, the rest sorted by SortedSet's
            // default string comparer and concatenated as key then value with no separators.
            // Example: d1=a, d10 empty, d2=b gives d1ad2b; with d10=c it gives d1ad10cd2b, since
            // d10 sorts before d2.
            SortedSet<string> sorts = new SortedSet<string>();
            foreach (String key in inputData.Keys)
            {
                if (!string.IsNullOrEmpty(inputData[key]))
                {
                    sorts.Add(key);
                }
            }
            var rawText = "";
            foreach (string key in sorts)
            {
                rawText += key + inputData[key];
            }
            return rawText;
        }

        private string GetSignMessage(Dictionary<string, string> inputData, string signKey)
        {
            try
            {
                var rawText = GetSignText(inputData);
                // The sign key wraps the text on both sides before MD5, e.g. K + d1ad2b + K, and
                // the hash is written as 32 lowercase hex characters. Any exception is logged and
                // yields an empty signature.
                rawText = signKey + rawText + signKey;
                MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] outStr = md5.ComputeHash(Encoding.UTF8.GetBytes(rawText));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < outStr.Length; i++)
                {
                    sb.Append(outStr[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception err)
            {
                logger.Error(err, "SignMessage error: ");
                return "";
            }
        }       

        private async Task PageReady(NativeCommand command)
        {
            // Alternate completion path to webview_Navigated where the page itself reports
            // readiness; the showHoming flag makes sure only one of the two runs the hand-off.
            GlobalData.Instance.InitFinished = true;
            if (showHoming)
            {
                showHoming = false;
                await ShowHome();
            }
        }

        private async Task QuryGesturePassword(NativeCommand command)
        {

            string savedPasswordToken = await SecurityStoreUtils.ReadGesturePasswordToken();
            // Replies with a bare number, 1 when a gesture password token is stored and 0 when
            // none is.
            var result = string.IsNullOrEmpty(savedPasswordToken) ? "0" : "1";
            var js = command.CallBack + "(" + result + ")";
            Eval(js);
        }


        private async Task ClearGesturePassword(NativeCommand command)
        {
            // The old user token is read before both stored tokens are cleared and is returned
            // with status 0000; the values are wrapped in single quotes without escaping.
            var oldToken = await SecurityStoreUtils.ReadGesturePasswordUserToken();
            await SecurityStoreUtils.SaveGesturePasswordUserToken("");
            await SecurityStoreUtils.SaveGesturePasswordToken("");

            var secData = "'0000','成功','" + oldToken + "'";
            // lastNativeCommand is this same command here, because dispatch stores it first.
            var js = lastNativeCommand.CallBack + "(" + secData + ")";
            Eval(js);
        }

        private async Task SetGesturePassword(NativeCommand command)
        {
            // The modal-closed handler is attached before pushing the page and detaches itself on
            // the first modal close, which is where the callback is answered; this method itself
            // replies nothing.
            Xamarin.Forms.Application.Current.ModalPopped += Current_ModalPopped;

            GesturePasswordPage page = new GesturePasswordPage(GesturePasswordPage.WorkMode.SetPassword, "", false, false);
            await Navigation.PushModalAsync(page);
        }

        private async Task checkGesturePassword(NativeCommand command)
        {
            Xamarin.Forms.Application.Current.ModalPopped += Current_ModalPopped;

            // The stored token is handed to the page so it can validate the drawn pattern; the
            // result arrives in Current_ModalPopped.
            var savedPasswordToken = await SecurityStoreUtils.ReadGesturePasswordToken();
            var validPasswordToken = savedPasswordToken;
            GesturePasswordPage page = new GesturePasswordPage(GesturePasswordPage.WorkMode.ValidPassword, validPasswordToken, true, true);

            await Navigation.PushModalAsync(page);

        }

        private async Task AgreePrivacyAgreement(NativeCommand command)
        {
            // The agreementVersion parameter is required and must parse as an integer; it is saved
            // so the InitData comparison stops showing the privacy page, and the WebView then goes
            // to the index.
            int agreementVersion = int.Parse(command.Params["agreementVersion"]);
            GlobalData.Instance.RuntimeDatas.AgreenmentVersion = agreementVersion;
            await SecurityStoreUtils.SaveRuntimeData();
            PageRedirect(GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl);
        }

        private async Task ReadData(NativeCommand command)
        {
            string dataKey = command.Params["key"];
            // ReadExternalData returns a pair whose Name is the timestamp and Value the data; all
            // three reply arguments are JSON-encoded strings, with null sent as an empty string.
            var ret = await SecurityStoreUtils.ReadExternalData(dataKey);
            var dataValue = ret.Value;
            var timestamp = ret.Name;

            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "(" + ToJsString(dataKey) + "," + ToJsString(dataValue) + "," + ToJsString(timestamp) + ")";
                Eval(js);
            }
        }

        private async Task SaveData(NativeCommand command)
        {
            // key, value and timestamp are all required parameters; the callback, if given,
            // receives true once the store call completes.
            string dataKey = command.Params["key"];
            var dataValue = command.Params["value"];
            var timestamp = command.Params["timestamp"];
            await SecurityStoreUtils.SaveExternalData(dataKey, dataValue, timestamp);
            
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "(true)";
                Eval(js);
            }
        }

        private void ReadSessionData(NativeCommand command)
        {
            string dataKey = command.Params["key"];
            // Session data is held by GlobalData for the process lifetime; a missing value comes
            // back to the page as an empty string.
            string value = GlobalData.Instance.GetSessionData(dataKey);
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "(" + ToJsString(dataKey) + "," + ToJsString(value) + ")";
                Eval(js);
            }
        }

        private void SaveSessionData(NativeCommand command)
        {
            string dataKey = command.Params["key"];
            string dataValue = command.Params["value"];
            // The callback receives true or false as returned by SetSessionData.
            bool suc = GlobalData.Instance.SetSessionData(dataKey, dataValue);
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string boolValue = "";
                if (suc)
                {
                    boolValue = "true";
                }
                else
                {
                    boolValue = "false";
                }
                string js = command.CallBack + "(" + boolValue + ")";
                Eval(js);
            }
        }

        private void Log(NativeCommand command)
        {
            // Only the exact lowercase levels debug, warn, info and error are logged; any other
            // level is ignored and no callback is sent.
            var level = command.Params["level"];
            if ("debug" == level)
            {
                logger.Debug(command.Params["value"]);
            }
            else if ("warn" == level)
            {
                logger.Warn(command.Params["value"]);
            }
            else if ("info" == level)
            {
                logger.Info(command.Params["value"]);
            }
            else if ("error" == level)
            {
                logger.Error(command.Params["value"]);
            }
        }

        private async Task LogEnable(NativeCommand command)
        {
            string enable = command.Params["enabled"];
            bool isEnable = false;
            // Only the exact string true turns logging on; anything else, including an empty
            // value, turns it off. The callback echoes the flag as applied.
            if (!string.IsNullOrEmpty(enable) && "true".Equals(enable))
            {
                isEnable = true;
            }
            GlobalData.Instance.AllowLog = isEnable;
            await LogStart();
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string boolValue = "";
                if (IsLoggerEnable())
                {
                    boolValue = "true";
                }
                else
                {
                    boolValue = "false";
                }
                string js = command.CallBack + "(" + boolValue + ")";
                Eval(js);
            }
        }

        private void SupportCommand(NativeCommand command)
        {
            var funcName = command.Params["funcName"];
            // Answers whether NativeCommand recognises funcName; unlike most handlers the callback
            // name is not checked for emptiness before evaluating.
            var isSupport = NativeCommand.SupportCommand(funcName);
            string boolValue = "";
            if (isSupport)
            {
                boolValue = "true";
            }
            else
            {
                boolValue = "false";
            }
            string js = command.CallBack + "(" + boolValue + ")";
            Eval(js);
        }
        private void ResetEnvironment(NativeCommand command)
        {
            //删除对应版记录文件，使得每次初始化都能执行
            string filename = "Client_" + GlobalData.Instance.GetClientVersion() + ".txt";
            // Deleting the version marker makes the next launch a first run, showing the guide and
            // letting initialization write the marker again.
            var filepath = FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, filename);
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }

            DeleteEnvironmentFile();
            // Also removes the environment file, ldata.dat and the init cache file, each only if
            // it exists.
            filepath = FileUtils.GetFilePath(Environment.SpecialFolder.LocalApplicationData, "ldata.dat");
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }

            filepath = FileUtils.GetInitCacheFilePath();
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
            // A null command, as passed by the reset button, skips the callback.
            if (command != null && !string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "()";
                Eval(js);
            }
        }

        private void IsProduct(NativeCommand command)
        {
            var boolValue = "";
            // Reports RuntimeEnvironment.PRODUCT to the page as a bare true or false.
            if (RuntimeEnvironment.PRODUCT)
            {
                boolValue = "true";
            }
            else
            {
                boolValue = "false";
            }
            string js = command.CallBack + "(" + boolValue + ")";
            Eval(js);
        }

        private async Task ScanIdCard(NativeCommand command)
        {
            // scanMode and showSwitch are true only for the exact string true, and both parameters
            // are required.
            bool scanMode = "true" == command.Params["scanMode"];
            bool showSwitch = "true" == command.Params["showSwitch"];

            IdCardScanResult result = await ocrsdkService.scanIdCard(scanMode, showSwitch);
            logger.Debug("ScanIdCard Result = " + result.IsSuccess);
            // The SDK result is copied into ScanIdCardResult field by field, so the JSON sent to
            // the page holds only these fields; on failure only IsSuccess and ErrorMsg are set.
            ScanIdCardResult res = new ScanIdCardResult();
            res.IsSuccess = result.IsSuccess;
            res.ErrorMsg = result.ErrorMsg;
            if (result.IsSuccess)
            {
                res.CardInfo = new ScanIdCardInfo();
                res.CardInfo.Address = result.CardInfo.Address;
                res.CardInfo.Birthday = result.CardInfo.Birthday;
                res.CardInfo.Folk = result.CardInfo.Folk;
                res.CardInfo.IdCardType = result.CardInfo.IdCardType;
                res.CardInfo.IdNum = result.CardInfo.IdNum;
                res.CardInfo.Issue = result.CardInfo.Issue;
                res.CardInfo.Name = result.CardInfo.Name;
                res.CardInfo.Period = result.CardInfo.Period;
                res.CardInfo.Sex = result.CardInfo.Sex;

                string filepath1;
                if (result.CardInfo.Photo1 != null)
                {
                    filepath1 = FileUtils.GetTempFilePath(Utils.GetNewGuid()+".png");
                    await SecurityStoreUtils.SaveToFile(filepath1, result.CardInfo.Photo1);
                    res.CardInfo.Photo1Path = await GetVisualFilePath(filepath1);
                }
                if (result.CardInfo.Photo2 != null)
                {
                    filepath1 = FileUtils.GetTempFilePath(Utils.GetNewGuid() + ".png");
                    await SecurityStoreUtils.SaveToFile(filepath1, result.CardInfo.Photo2);
                    res.CardInfo.Photo2Path = await GetVisualFilePath(filepath1);
                }
            }
            else
            {
                logger.Debug(result.ErrorMsg);
            }

            // The serialized object is inserted as a JavaScript object literal, not a string, so
            // the callback receives a ready object.
            var mvalue = JsonSerializer.Serialize<ScanIdCardResult>(res);
            string js = command.CallBack + "(" + mvalue + ")";
            Eval(js);
        }

        private async Task<string> GetRealFilePath(string visualFilePath)
        {
            var filePath = "";
            if(visualFilePath.StartsWith("fp://"))
            {
                var relateFilePath = visualFilePath.Substring(5);
                var fileFullPath = FileUtils.GetTempFilePath(relateFilePath);
                var data = FileUtils.ReadTextFile(fileFullPath);
                filePath = await SecurityUtils.DecryptToString(GlobalData.Instance.MemoryDataSecurityKey, data);
            }
            return filePath;
        }
        private async Task<string> GetVisualFilePath(string realFilePath)
        {
            // Inverse of GetRealFilePath: every call creates a new GUID-named handle file, so one
            // real file can have several handles, and all of them stop resolving when InitData
            // clears the temp folder and replaces the key on the next launch.
            string encryptedPath = await SecurityUtils.Encrypt(GlobalData.Instance.MemoryDataSecurityKey, realFilePath);
            var filename = Utils.GetNewGuid();
            var filepath = FileUtils.GetTempFilePath(filename);
            FileUtils.WriteTextFile(filepath, encryptedPath);
            return "fp://"+filename;
        }

        private async Task ReadFileContent(NativeCommand command)
        {
            string filePath = command.Params["filePath"];
            filePath = await GetRealFilePath(filePath);


            // isEnc is true only for the exact string true and selects
            // SecurityStoreUtils.ReadFromFile; otherwise the bytes are read through FileUtils as
            // stored.
            bool isEncryptFile = command.Params["isEnc"] == "true";
            bool isSuccess = true;
            string errorMsg = "";
            string base64Content = "";

            // Errors are collected in isSuccess and errorMsg instead of thrown, so the callback
            // always receives success flag, message and Base64 content.
            if (string.IsNullOrEmpty(filePath))
            {
                isSuccess = false;
                errorMsg = "缺少参数filePath";
            }

            if (isSuccess)
            {
                if (!File.Exists(filePath))
                {
                    isSuccess = false;
                    errorMsg = "文件" + filePath + "不存在";
                }
            }

            if (isSuccess)
            {
                var content = new byte[]{ };
                if (isEncryptFile)
                {
                    content = await SecurityStoreUtils.ReadFromFile(filePath);
                }
                else
                {
                    content = await FileUtils.ReadFromFile(filePath);
                }
                if (content != null)
                {
                    // The limit is 1.4 × 1024 × 1024 = 1,468,006.4 bytes, so files up to 1,468,006
                    // bytes pass; Base64 then grows the payload by a third, to roughly 1.96
                    // million characters.
                    if (content.Length < 1.4 * 1024 * 1024)
                    {
                        base64Content = Convert.ToBase64String(content);
                    }
                    else
                    {
                        isSuccess = false;
                        errorMsg = "文件尺寸太大，文件尺寸限制不能超过1.4M";
                    }
                }
                else
                {
                    isSuccess = false;
                    errorMsg = "文件内容为空";
                }
            }
            // The whole Base64 payload is written to the debug log when logging is on.
            logger.Debug(base64Content);
            var js = command.CallBack + "(" + (isSuccess ? "true" : "false") + "," + ToJsString(errorMsg) + "," + ToJsString(base64Content) + ")";
            Eval(js);
        }

        private async Task ReadImageThumbnail(NativeCommand command)
        {
            string filePath = command.Params["filePath"];
            filePath = await GetRealFilePath(filePath);
            // Same parameter and error handling as ReadFileContent, but with no size ceiling;
            // large images are scaled down instead.
            bool isEncryptFile = command.Params["isEnc"] == "true";
            bool isSuccess = true;
            string errorMsg = "";
            string base64Content = "";

            if (string.IsNullOrEmpty(filePath))
            {
                isSuccess = false;
                errorMsg = "缺少参数filePath";
            }

            if (isSuccess)
            {
                if (!File.Exists(filePath))
                {
                    isSuccess = false;
                    errorMsg = "文件" + filePath + "不存在";
                }
            }

            if (isSuccess)
            {
                var content = new byte[] { };
                if (isEncryptFile)
                {
                    content = await SecurityStoreUtils.ReadFromFile(filePath);
                }
                else
                {
                    content = await FileUtils.ReadFromFile(filePath);
                }

                //处理图片，保证尺寸不要太大
                if (content != null)
                {
                    // 700 KiB is 716,800 bytes; files at or below it are returned unchanged,
                    // images or not.
                    if (content.Length > 700 * 1024)
                    {
                        // ratio is the file size as an integer percentage of 700 KiB, applied to
                        // each side. Example: 1,433,600 bytes gives ratio 200, so width and height
                        // are halved and the pixel count drops to a quarter; the resulting byte
                        // size depends on the PNG encoding, not on this ratio.
                        int ratio = content.Length * 100 / 700 / 1024;
                        //不是图片时解码得到 null，无法缩小，保留原内容
                        using (var bitmap = SKBitmap.Decode(new MemoryStream(content)))
                        {
                            if (bitmap != null)
                            {
                                using (var resized = bitmap.Resize(new SKSizeI( bitmap.Width*100/ratio , bitmap.Height * 100 / ratio), SKFilterQuality.High))
                                using (var memStream = new MemoryStream())
                                using (var wstream = new SKManagedWStream(memStream))
                                {
                                    // The resized bitmap is re-encoded as PNG whatever the input
                                    // format; PNG is lossless, so the quality argument does not
                                    // change the output.
                                    resized.Encode(wstream, SKEncodedImageFormat.Png, 100);
                                    content = memStream.ToArray();
                                }
                            }
                        }
                    }
                }

                if (content != null)
                {
                    base64Content = Convert.ToBase64String(content);
                }
                else
                {
                    isSuccess = false;
                    errorMsg = "文件内容为空";
                }
            }
            var js = command.CallBack + "(" + (isSuccess ? "true" : "false") + "," + ToJsString(errorMsg) + "," + ToJsString(base64Content) + ")";
            Eval(js);
        }

        private async Task LocalFilePicker(NativeCommand command)
        {
            // title, filetype and multi are required parameters; filetype is a comma-separated
            // list of type codes.
            var title = command.Params["title"];
            var fileType = command.Params["filetype"];
            var multi = command.Params["multi"];

            var selectFilePath = "";
            var selectFileName = "";
            var selectFileContentType = "";

                // Action sheets and pickers run on the main thread; any exception inside is
                // logged, and the callback below still sends whatever was collected, possibly all
                // empty.
                await MainThread.InvokeOnMainThreadAsync(async () => {

                    try
                    {
                        string pickType = "图像文件";
                        var ftype = fileType.Split(new char[] { ',' });
                        var pickTypes = new List<string>();
                        // Codes 0 to 4 map to the five picker types; unknown codes are ignored,
                        // and if none is valid all five are offered.
                        foreach (var v in ftype)
                        {
                            if (v == "0")
                            {
                                pickTypes.Add("图像文件");
                            }
                            else if (v == "1")
                            {
                                pickTypes.Add("Jpeg图像文件");
                            }
                            else if (v == "2")
                            {
                                pickTypes.Add("Png图像文件");
                            }
                            else if (v == "3")
                            {
                                pickTypes.Add("Pdf文件");
                            }
                            else if (v == "4")
                            {
                                pickTypes.Add("视频文件");
                            }
                        }
                        if (pickTypes.Count == 0)
                        {
                            pickTypes.Add("图像文件");
                            pickTypes.Add("Jpeg图像文件");
                            pickTypes.Add("Png图像文件");
                            pickTypes.Add("Pdf文件");
                            pickTypes.Add("视频文件");
                        }
                        // A single type is used directly; several are offered in an action sheet,
                        // and an answer that matches no type, such as a dismissed sheet, leaves
                        // FileTypes unset.
                        if(pickTypes.Count == 1)
                        {
                            pickType = pickTypes[0];
                        }else if (pickTypes.Count > 1)
                        {
                            pickType = await DisplayActionSheet("请选择文件类型","","", pickTypes.ToArray());
                        }
                        var pickOptions = new PickOptions { PickerTitle = title };
                        if (pickType == "图像文件")
                        {
                            pickOptions.FileTypes = FilePickerFileType.Images;
                        }else if (pickType == "Jpeg图像文件")
                        {
                            pickOptions.FileTypes = FilePickerFileType.Jpeg;
                        }else if (pickType == "Png图像文件")
                        {
                            pickOptions.FileTypes = FilePickerFileType.Png;
                        }else if (pickType == "Pdf文件")
                        {
                            pickOptions.FileTypes = FilePickerFileType.Pdf;
                        }else if (pickType == "视频文件")
                        {
                            pickOptions.FileTypes = FilePickerFileType.Videos;
                        }
                        FileResult[] fileList;
                        // multi equal to 1 allows several files; a null result returns from the
                        // lambda early and the reply is empty.
                        if ("1" == multi)
                        {
                            var results = await FilePicker.PickMultipleAsync(pickOptions);
                            if (results == null)
                            {
                                fileList = null;
                                return;
                            }
                            fileList = results.ToArray();
                        }
                        else
                        {
                            var result = await FilePicker.PickAsync(pickOptions);
                            // A cancelled single pick gives an array holding one null result; the
                            // loop then throws on it and the catch logs the exception, so the
                            // reply is empty.
                            fileList = new FileResult[] { result };
                        }
                        if (fileList != null && fileList.Length > 0)
                        {
                            foreach (var myFileResult in fileList)
                            {
                                logger.Debug("select file: " + myFileResult.ContentType + ";" + myFileResult.FileName + ";" + myFileResult.FullPath);
                                if (selectFileName.Length > 0) { selectFileName += ","; selectFilePath += ","; selectFileContentType += ","; }
                                string fileExt = FileUtils.GetFileExt(myFileResult.FileName);
                                // Each pick is copied into a GUID-named temp file keeping the
                                // original extension, and the three lists are built in step and
                                // comma-joined, so the Nth path, name and content type belong
                                // together.
                                string tempFilePath = FileUtils.GetTempFilePath(Utils.GetNewGuid() + fileExt);
                                using (var stream = await myFileResult.OpenReadAsync())
                                using (var newStream = File.OpenWrite(tempFilePath))
                                {
                                    await stream.CopyToAsync(newStream);
                                }
                                selectFilePath += await GetVisualFilePath(tempFilePath);
                                selectFileName += myFileResult.FileName;
                                selectFileContentType += myFileResult.ContentType;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        logger.Error(err, "FilePicker error: " + err.Message);
                    }

                });

            var js = command.CallBack + "(" + ToJsString(selectFilePath) + "," + ToJsString(selectFileName) + "," + ToJsString(selectFileContentType) + ")";
            Eval(js);
        }

        private async Task LocalMediaPicker(NativeCommand command)
        {
            var title = command.Params["title"];
            var mediaType = command.Params["mediaType"];

            var selectFilePath = "";
            var selectFileName = "";
            var selectFileExt = "";
            var selectFileContentType = "";

                await MainThread.InvokeOnMainThreadAsync(async () => {

                    try
                    {
                        string pickType = "图片";
                        // Codes 0 to 3 choose library photo, camera photo, library video or
                        // recorded video; unknown codes are ignored and none valid offers all
                        // four.
                        var ftype = mediaType.Split(new char[] { ',' });
                        var pickTypes = new List<string>();
                        foreach (var v in ftype)
                        {
                            if (v == "0") //系统图库选择照片
                            {
                                pickTypes.Add("照片");
                            }
                            else if (v == "1") //拍照
                            {
                                pickTypes.Add("拍照");
                            }
                            else if (v == "2") //本地视频
                            {
                                pickTypes.Add("视频");
                            }
                            else if (v == "3") //拍摄视频
                            {
                                pickTypes.Add("拍摄");
                            }
                        }
                        if (pickTypes.Count == 0)
                        {
                            pickTypes.Add("照片");
                            pickTypes.Add("拍照");
                            pickTypes.Add("视频");
                            pickTypes.Add("拍摄");
                        }
                        if (pickTypes.Count == 1)
                        {
                            pickType = pickTypes[0];
                        }
                        else if (pickTypes.Count > 1)
                        {
                            pickType = await DisplayActionSheet("请选择文件类型", "", "", pickTypes.ToArray());
                        }
                        var pickOptions = new MediaPickerOptions { Title = title };
                        FileResult myFileResult = null;
                        if (pickType == "照片")
                        {
                            myFileResult = await MediaPicker.PickPhotoAsync(pickOptions);
                        }
                        else if (pickType == "拍照")
                        {
                            myFileResult = await MediaPicker.CapturePhotoAsync(pickOptions);
                        }
                        else if (pickType == "视频")
                        {
                            myFileResult = await MediaPicker.PickVideoAsync(pickOptions);
                        }
                        else if (pickType == "拍摄")
                        {
                            myFileResult = await MediaPicker.CaptureVideoAsync(pickOptions);
                        }
                        // Nothing selected, or an unmatched sheet answer, leaves all reply values
                        // empty.
                        if (myFileResult != null)
                        {
                            logger.Debug("select media: " + myFileResult.ContentType + ";" + myFileResult.FileName + ";" + myFileResult.FullPath);

                            string fileExt = FileUtils.GetFileExt(myFileResult.FileName);
                            string tempFilePath = FileUtils.GetTempFilePath(Utils.GetNewGuid() + fileExt);
                            using (var stream = await myFileResult.OpenReadAsync())
                            using (var newStream = File.OpenWrite(tempFilePath))
                            {
                                await stream.CopyToAsync(newStream);
                            }
                            selectFilePath = await this.GetVisualFilePath(tempFilePath);
                            selectFileName = myFileResult.FileName;
                            selectFileExt = fileExt;
                            selectFileContentType = myFileResult.ContentType;
                        }
                    }
                    catch (Exception err)
                    {
                        logger.Error(err, "MediaPicker error: " + err.Message);
                    }
                });
            var js = command.CallBack + "(" + ToJsString(selectFilePath) + "," + ToJsString(selectFileName) + "," + ToJsString(selectFileContentType) + ")";
            Eval(js);
        }

        private async Task LocalShare(NativeCommand command)
        {
            var shareTitle = command.Params["shareTitle"];
            var shareType = command.Params["shareType"];
            var shareParam = command.Params["shareParam"];
            if (shareType == "0")
            {
                ShareTextRequest request1 = new ShareTextRequest();
                request1.Text = shareParam;
                request1.Title = shareTitle;
                await Share.RequestAsync(request1);
            }
            else if (shareType == "1")
            {
                ShareTextRequest request1 = new ShareTextRequest();
                request1.Uri = shareParam;
                request1.Title = shareTitle;
                await Share.RequestAsync(request1);
            }
            else if (shareType == "2")
            {
                string filePath = await GetRealFilePath(shareParam);
                if (File.Exists(filePath))
                {
                    ShareFileRequest request1 = new ShareFileRequest();
                    request1.File = new ShareFile(filePath);
                    request1.Title = shareTitle;
                    await Share.RequestAsync(request1);
                }
                else
                {
                    logger.Debug("invalid share param: " + shareParam);
                }
            }
            else
            {
                logger.Debug("invalid share type: " + shareType);
            }

        }
        private async Task LocalDropdownSelect(NativeCommand command)
        {
            var title = command.Params["title"];
            var cancel = command.Params["cancel"];
            var destruction = command.Params["destruction"];
            var buttonSep = command.Params["buttonSep"];
            var buttonValues = command.Params["buttons"];

            // Buttons are split on the page-supplied separator with empty entries dropped, e.g.
            // A|B||C with separator | gives A, B and C.
            var buttons = buttonValues.Split(new string[] { buttonSep }, StringSplitOptions.RemoveEmptyEntries);
            string result = "";
            await MainThread.InvokeOnMainThreadAsync(async () => {
                result = await DisplayActionSheet(title, cancel, destruction, buttons);
            });
            // The chosen label, the cancel or destruction text, or an empty string when the sheet
            // returns null, is sent back as a JSON string.
            var js = command.CallBack + "(" + ToJsString(result) + ")";
            Eval(js);
        }

        private async Task logfileList(NativeCommand command)
        {
            string logPath = FileUtils.GetLogFilePath();
            logger.Debug("logs path: " + logPath);

            string logsList = "";

            if (Directory.Exists(logPath))
            {
                string[] logfiles = Directory.GetFiles(logPath);
                foreach (string logfile in logfiles)
                {
                    if (logfile == ".") continue;
                    if (logfile == "..") continue;
                    if (!string.IsNullOrEmpty(logsList))
                    {
                        logsList += ",";
                    }
                    string logname = Path.GetFileNameWithoutExtension(logfile);
                    logsList += logname + "=" + await GetVisualFilePath(logfile);


                }
            }
            var js = command.CallBack + "(" + ToJsString(logsList) + ")";
            Eval(js);
        }

        private async Task tel(NativeCommand command)
        {
            string phoneNumber = command.Params["number"];
            // The dialer opens on the main thread; failures are logged and the argument-less
            // callback runs either way.
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () => {
                    PhoneDialer.Open(phoneNumber);
                });
            }
            catch(Exception e)
            {
                logger.Error(e, "tel error " + e.Message);
            }
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "()";
                Eval(js);
            }
        }

        private async Task openUrl(NativeCommand command)
        {
            string url = command.Params["url"];
            // mode defaults to 1; 0 opens the system-preferred in-app browser and any other value
            // the external browser. The url parameter is required.
            var mode = command.GetStringParamValue("mode", "1");
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (mode == "0")
                    {
                        await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                    }
                    else
                    {
                        await Browser.OpenAsync(url, BrowserLaunchMode.External);
                    }
                });
            }
            catch (Exception e)
            {
                logger.Error(e, "tel error " + e.Message);
            }
            if (!string.IsNullOrEmpty(command.CallBack))
            {
                string js = command.CallBack + "()";
                Eval(js);
            }
        }

        private void PageRedirect(NativeCommand command)
        {
            // The url parameter is always taken as relative to PageUrlPrefix: empty goes to the
            // index, /a.html becomes prefix/a.html, and a.html gets the slash added first, giving
            // the same result.
            string url = command.Params["url"];
            if (string.IsNullOrEmpty(url))
            {
                url = GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl;
            }
            else if (url.StartsWith("/"))
            {
                url = GlobalData.Instance.PageUrlPrefix + url;
            }
            else
            {
                url = GlobalData.Instance.PageUrlPrefix + "/" + url;
            }
            PageRedirect(url);
        }
        public void PageRedirect(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                if (!url.StartsWith("/"))
                {
                    url = "/" + url;
                }
                url = GlobalData.Instance.PageUrlPrefix + url;
            }
            // In one named test environment the index page is swapped for test.html.
            if (GlobalData.Instance.Environment.Name == "键盘测试" && url == (GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl))
            {
                url = GlobalData.Instance.PageUrlPrefix + "/test.html";
            }
            logger.Debug("prepare redirect to: " + url);
            // Cookies from the last version handshake are copied into the WebView before loading:
            // the platform store is cleared, each cookie is added under PageUrlPrefix, and the
            // container is set before Source so the load carries them.
            MainThread.BeginInvokeOnMainThread(() => {
                if (GlobalData.Instance.LastSessionCookies != null)
                {
                    commonService.ClearCookies();
                    var container = new CookieContainer();
                    var serverUri = new Uri(GlobalData.Instance.PageUrlPrefix, UriKind.RelativeOrAbsolute);
                    foreach (Cookie cookieItem in GlobalData.Instance.LastSessionCookies)
                    {
                        container.Add(serverUri, cookieItem);
                        logger.Debug("add cookie to webview," + cookieItem.Name + "=" + cookieItem.Value);
                    }
                    webview.Cookies = container;
                }
                webview.Source = url;
            });
        }


        private async Task DataRequest(NativeCommand command)
        {
            string data = command.Params["data"];
            string url = command.Params["url"];
            string signType = command.Params["signType"];
            string encType = command.Params["encType"];
            string channelType = command.Params["channelType"];
            string signIdKey = command.Params["signIdKey"];
            string files = "";
            // files is optional and read with TryGetValue; the other six parameters are required.
            command.Params.TryGetValue("files", out files);

            // Sign type 3 needs a ready imssdkService and a certificate for the sign key. Without
            // SDK support, or with no key from the page or GlobalData, it falls back to type 1; a
            // page-supplied key whose certificate is still missing after one download attempt also
            // falls back.
            if (signType == "3")
            {
                if (!GlobalData.Instance.SupportImssdk)
                {
                    logger.Warn("Imssdk初始化失败或未完成，不支持商密签名");
                    signType = "1";
                }
                else
                {
                    if (string.IsNullOrEmpty(signIdKey))
                    {
                        if (!string.IsNullOrEmpty(GlobalData.Instance.ImssdkSignIdKey))
                        {
                            signIdKey = GlobalData.Instance.ImssdkSignIdKey;
                        }
                        else
                        {
                            logger.Warn("Imssdk签名准备失败，缺少SignIdKey");
                            signType = "1";
                        }

                    }
                    else
                    {
                        bool certExist = false;

                        certExist = imssdkService.CertExists(signIdKey);
                        if (!certExist)
                        {
                            certExist = await imssdkService.CertDownload(signIdKey);

                            // Existence is checked again after the download instead of relying on
                            // the download's return value.
                            certExist = imssdkService.CertExists(signIdKey);
                        }

                        if (!certExist)
                        {
                            logger.Warn("未找到Imssdk证书，无法进行Imssdk签名");
                            signType = "1";
                        }
                    }
                }
            }

            var req = new ServerRequest();

            // Drops the first path segment, e.g. /gw/user/query becomes /user/query; the url must
            // contain a second slash, since IndexOf returning -1 makes Substring throw.
            int urlPos = url.IndexOf("/", 1);
            url = url.Substring(urlPos);

            req.Data = data;
            req.ZipFlag = "0";
            req.EncryptMethod = encType;
            req.SignMethod = signType;
            // After a successful handshake each runtime key map holds one entry, so First picks
            // the current key name; names, not key values, travel as d5 and d10.
            req.EncryptParam = GlobalData.Instance.RuntimeEncKeys.Keys.First();
            req.SignParam = GlobalData.Instance.RuntimeSignKeys.Keys.First();

            if (signType == "3")
            {
                req.SafeSignParam = signIdKey;
            }

            req.ClientType = GlobalData.Instance.GetClientType();
            req.ClientVersion = GlobalData.Instance.GetClientVersion();
            
            List<string> uploadFileList = new List<string>();
            List<string> deleteFileList = new List<string>();
            if (files != null && files.Length > 0)
            {
                string[] mfiles = files.Split(new char[] { ',' });
                foreach (var file in mfiles)
                {
                    if (file.Length < 1)
                    {
                        continue;
                    }
                    string fileEncType = file.Substring(0, 1);
                    var filepath = await GetRealFilePath(file.Substring(1));

                    int dotpos = filepath.LastIndexOf(".");
                    string ext = filepath.Substring(dotpos);
                    string uploadFile;
                    // Flag 1 means the file is stored encrypted with the external data key; it is
                    // decrypted to a temp copy that is deleted after the request.
                    if (fileEncType == "1")
                    {
                        string file1 = FileUtils.GetTempFilePath(Utils.GetNewGuid() + ext);
                        string localkey = await SecurityStoreUtils.ReadExternalDataKey();
                        await SecurityUtils.Decrypt(localkey, filepath, file1);
                        uploadFile = file1;
                        deleteFileList.Add(file1);
                    }
                    else
                    {
                        uploadFile = filepath;
                    }

                    // With body encryption 1 the file is also encrypted with the runtime key into
                    // another temp file, and its source is deleted at once and dropped from the
                    // cleanup list. With flag 0 that source is the file the handle pointed at, so
                    // the handle resolves to a missing file afterwards.
                    if (req.EncryptMethod == "1")
                    {
                        string file1 = FileUtils.GetTempFilePath(Utils.GetNewGuid() + ext);
                        await SecurityUtils.Encrypt(GlobalData.Instance.GetEncKey(req.EncryptParam), uploadFile, file1);
                        uploadFileList.Add(file1);
                        deleteFileList.Remove(uploadFile);
                        File.Delete(uploadFile);
                    }
                    else
                    {
                        uploadFileList.Add(uploadFile);
                    }
                }
            }
            req.Files = uploadFileList;


            bool successed = false;
            bool retSuccessed = false;
            string retData = "";
            int tryCount = 0;
            bool shareLog = false;

            // Loops until a call succeeds or the user gives up in a dialog; each pass picks the
            // channel again, so a channel marked as failing is replaced through
            // RuntimeServerUrlsQueryMore on the next pass.
            while (!successed)
            {

                var channelUrl = "";
                if (!string.IsNullOrEmpty(channelType))
                {
                    var channelInfo = GlobalData.Instance.RuntimeServerUrlsQuery(channelType);
                    if (channelInfo != null)
                    {
                        if (channelInfo.IsError)
                        {
                            channelInfo = GlobalData.Instance.RuntimeServerUrlsQueryMore(channelType);
                        }
                        channelUrl = channelInfo.Url;
                    }
                }
                // In one named non-product environment every request goes to the current server
                // prefix.
                if (!RuntimeEnvironment.PRODUCT && GlobalData.Instance.Environment.Name == "公司转发建信")
                {
                    channelUrl = GlobalData.Instance.CurrentServerUrlPrefix;
                }
                if(string.IsNullOrEmpty(channelUrl))
                {
                    channelUrl = GlobalData.Instance.CurrentServerUrlPrefix;
                }
                req.Url = channelUrl + url;
                // Request id and timestamp are renewed on every attempt.
                req.RequestId = Utils.GetNewGuid();
                req.Timestamp = GetJavaTimestamp();

                ServerResponse res = await CallServer(channelUrl, req, GlobalData.SERVER_CALL_TIMEOUT);

                // Code 1009 triggers a new handshake without update prompts (which also uploads
                // client info), a new request id, timestamp and key names, and one retry against
                // the current server prefix rather than the channel.
                if (res.Code == "1009")
                {
                    //重新版本认证
                    await ClientVersionVerify(false);

                    req.RequestId = Utils.GetNewGuid();
                    req.Timestamp = GetJavaTimestamp();
                    req.EncryptParam = GlobalData.Instance.RuntimeEncKeys.Keys.First();
                    req.SignParam = GlobalData.Instance.RuntimeSignKeys.Keys.First();

                    res = await CallServer(GlobalData.Instance.CurrentServerUrlPrefix, req, GlobalData.SERVER_CALL_TIMEOUT);
                }

                if (res.Code == "0000")
                {
                    successed = true;
                    retSuccessed = true;
                    retData = res.Data;
                }
                else
                {
                    // Code 1007 on a type 3 request falls back to type 1 for the next attempt and
                    // deletes the certificate, so a later type 3 request downloads a new one.
                    if(res.Code=="1007")
                    {
                        if (req.SignMethod == "3")
                        {
                            logger.Warn("国密签名，签名验证失败,使用正常签名重试");
                            req.SignMethod = "1";
                            if (GlobalData.Instance.SupportImssdk)
                            {
                                if (!string.IsNullOrEmpty(signIdKey))
                                {
                                    if (imssdkService.DeleteCert(signIdKey))
                                    {
                                        logger.Debug("删除国密证书成功@" + signIdKey);
                                    }
                                    else
                                    {
                                        logger.Debug("删除国密证书失败");
                                    }
                                }
                                else
                                {
                                    logger.Debug("签名Key不存在，无法删除国密证书");
                                }
                            }
                            else
                            {
                                logger.Debug("不支持国密签名，无法删除国密证书");
                            }
                        }
                    }
                    else
                    {
                        // Other failures mark the channel as failing when its URL uses
                        // GUOMI_PREFIX, so the next pass asks for another server.
                        var guomiServer = GlobalData.Instance.RuntimeServerUrlsQuery(channelType);
                        if(guomiServer!=null && guomiServer.Url.StartsWith(GlobalData.GUOMI_PREFIX))
                        {
                            guomiServer.IsError = true;
                        }
                    }
                    // The first failure retries without asking. From the second on, a
                    // retry-or-cancel dialog appears; at the fifth and from the tenth try onward,
                    // when logging is allowed, it offers sharing the log instead, where sharing
                    // keeps retrying and cancel stops.
                    tryCount++;
                    if (tryCount != 1)
                    {
                        if (tryCount == 5 || tryCount >= 10)
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () => {
                                if (GlobalData.Instance.AllowLog)
                                {
                                    shareLog = await DisplayAlert("提示信息", "所有服务器无法访问", "分享日志", "取消");
                                    if (shareLog)
                                    {
                                        await LocalShareCurrentLog();
                                    }
                                    else
                                    {
                                        successed = true;
                                    }
                                }
                                else
                                {
                                    var reInitResult = await DisplayAlert("提示信息", "服务器调用失败:" + res.Msg, "重新尝试", "取消");
                                    if (!reInitResult)
                                    {
                                        successed = true;
                                    }
                                }
                            });
                        }
                        else
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () => {
                                var reInitResult = await DisplayAlert("提示信息", "服务器调用失败:" + res.Msg, "重新尝试", "取消");
                                if (!reInitResult)
                                {
                                    successed = true;
                                }
                            });
                        }
                    }
                }
            }

            // Decrypted temp copies are deleted whatever the outcome.
            if (deleteFileList.Count > 0)
            {
                foreach (var file in deleteFileList)
                {
                    File.Delete(file);
                }
            }
            if (retSuccessed)
            {
                // Server data is inserted as a raw JavaScript expression, so it must be valid JSON
                // or script; on failure the page gets false with an empty object.
                var js = command.CallBack + "(true,''," + retData + ")";
                Eval(js);
            }
            else
            {
                var js = command.CallBack + "(false,'',{})";
                Eval(js);
            }
        }

        private string GetJavaTimestamp()
        {
            // Milliseconds since the Unix epoch in UTC: ticks are 100 ns, so dividing by 10,000
            // gives milliseconds; one second after the epoch is 10,000,000 ticks and gives the
            // string 1000.
            DateTime time = DateTime.Now;
            time = time.ToUniversalTime();
            long curTick = time.Ticks;
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return (((curTick - startTime.Ticks) / 10000)).ToString();
        }

        private async Task ClientConfigQuery()
        {
            var req = new ServerRequest();
            // Runs after home is shown, with empty data, encrypted and signed with method 1 and
            // the runtime keys against the current server.
            req.Url = GlobalData.Instance.CurrentServerUrlPrefix + GlobalData.ClientConfigQueryUrl;
            req.RequestId = Utils.GetNewGuid();
            req.Timestamp = GetJavaTimestamp();
            req.Data = "";
            req.ZipFlag = "0";
            req.EncryptMethod = "1";
            req.EncryptParam = GlobalData.Instance.RuntimeEncKeys.Keys.First();
            req.SignMethod = "1";
            req.SignParam = GlobalData.Instance.RuntimeSignKeys.Keys.First();

            req.ClientType = GlobalData.Instance.GetClientType();
            req.ClientVersion = GlobalData.Instance.GetClientVersion();

            var res = await CallServer(GlobalData.Instance.CurrentServerUrlPrefix, req, GlobalData.SERVER_CALL_TIMEOUT);

            // A literal null body is treated like no data. The new config is saved first, so the
            // ad fields checked below are the updated ones.
            if (res.Code == "0000" && !string.IsNullOrEmpty(res.Data) && res.Data != "null")
            {
                await SecurityStoreUtils.UpdateInitFile(res.Data);
                if (GlobalData.Instance.InitConfig.OpenPageConfig != null && !string.IsNullOrEmpty(GlobalData.Instance.InitConfig.OpenPageConfig.ImgUrl))
                {
                    var imgUrl = GetAdImgUrl(GlobalData.Instance.InitConfig.OpenPageConfig.ImgUrl);
                    var localFileName = GetLocalAdImgFileName(GlobalData.Instance.InitConfig.OpenPageConfig.ImgUrl);
                    // The ad image is downloaded only if its cache file is missing; failures are
                    // logged and tried again on a later start, and CheckAdImage shows it from the
                    // next launch.
                    if (!File.Exists(localFileName))
                    {
                        try
                        {
                            await WebUtils.RequestUrlToFile(imgUrl, localFileName);
                        }
                        catch (Exception e)
                        {
                            logger.Warn("can't download img: " + imgUrl + " beacuse " + e.Message);
                        }
                    }
                }
            }
            else
            {
                logger.Error("client config query error: " + res.Msg + ";" + res.Data);
            }
        }

        private string GetLocalAdImgFileName(string imgUrl)
        {
            // The cache name is the Base64 of the MD5 of the absolute URL plus the extension of
            // the path before any query, e.g. /ad/b.png?v=2 keeps .png; a changed URL, query
            // included, gets a new file.
            string currImgUrl = GetAdImgUrl(imgUrl);

            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] urlHash = md5.ComputeHash(Encoding.UTF8.GetBytes(currImgUrl));
            string targetFilename = Convert.ToBase64String(urlHash);
            string targetFileExt = "";
            int dotpos = imgUrl.IndexOf("?");
            if (dotpos > 0)
            {
                imgUrl = imgUrl.Substring(0, dotpos);
            }
            dotpos = imgUrl.LastIndexOf(".");
            if (dotpos > 0)
            {
                targetFileExt = imgUrl.Substring(dotpos);
            }
            targetFilename += targetFileExt;
            var adFileName = FileUtils.GetFilePath(Environment.SpecialFolder.MyDocuments, "image/" + targetFilename);
            return adFileName;
        }

        private string GetAdImgUrl(string url)
        {
            // Relative ad URLs resolve against PageUrlPrefix the same way PageRedirect does.
            string imgUrl = url;
            if (!imgUrl.StartsWith("http://") && !imgUrl.StartsWith("https://"))
            {
                if (!imgUrl.StartsWith("/"))
                {
                    imgUrl = "/" + imgUrl;
                }
                imgUrl = GlobalData.Instance.PageUrlPrefix + imgUrl;
            }
            return imgUrl;
        }

        private async Task LocalShareCurrentLog()
        {
            // Shares the current nlog.csv from the log folder; nothing happens when the file does
            // not exist.
            string logfile = FileUtils.GetLogFilePath();
            logfile = Path.Combine(logfile, "nlog.csv");
            
            if (File.Exists(logfile))
            {
                await MainThread.InvokeOnMainThreadAsync(async () => {
                    ShareFileRequest request1 = new Xamarin.Essentials.ShareFileRequest();
                    request1.Title = "当前日志";
                    request1.File = new Xamarin.Essentials.ShareFile(logfile);
                    await Xamarin.Essentials.Share.RequestAsync(request1);
                });
            }
        }

        private async Task ClientVersionVerify(bool firstCheck)
        {
            // pauseTime freezes the ad countdown for the whole check and is cleared at the end;
            // the quit path returns early without clearing it.
            pauseTime = true;
            bool success = false;

            var tryCount = 0;

            // The server list is rebuilt each time: channels from the comma-separated
            // ServerUrlList first, named with a sequence number starting at 1, then the
            // environment's own prefixes. ResetDefaultKeys runs before the handshake, which names
            // its keys through GetDefaultEncKeyIndex.
            GlobalData.Instance.RuntimeServerUrlsClear();
            if(!string.IsNullOrEmpty(GlobalData.Instance.InitConfig.ServerUrlList)) {

                String[] channels = GlobalData.Instance.InitConfig.ServerUrlList.Split(new char[] { ',' });
                for (int i = 0; i < channels.Length; i++)
                {
                    var info = channels[i];
                    GlobalData.Instance.RuntimeServerUrlsAdd("配置通道" + (i + 1).ToString(), info);

                }
            }
            foreach (var n in GlobalData.Instance.Environment.ServerUrlPrefix)
            {
                GlobalData.Instance.RuntimeServerUrlsAdd(n.Name, n.Value);
            }
            GlobalData.Instance.ResetDefaultKeys();

            while (!success)
            {
                // Channels are tried in list order until one accepts: 2 keeps that prefix and
                // stops, 1 (client rejected) shows an alert and quits except in one named
                // environment where the next channel is tried, and 0 marks the channel as failing.
                foreach (var n in GlobalData.Instance.RuntimeServerUrlPrefixs)
                {
                    var currChannel = n.Name;
                    var currServerPrefix = n.Url;

                    logger.Debug("检查" + currChannel + ":" + currServerPrefix);

                    var ret = await ClientVersionVerify(currServerPrefix);

                    if (ret == 2)
                    {
                        GlobalData.Instance.CurrentServerUrlPrefix = currServerPrefix;
                        success = true;
                        break;
                    }
                    else if (ret == 1)
                    {
                        if (GlobalData.Instance.Environment.Name == "建信云生产")
                        {
                            //云生产找下其他服务器
                            continue;
                        }
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await this.DisplayAlert("提示信息", "客户端校验失败，请联系客服人员，谢谢！", "确定");
                            commonService.Quit();
                        });
                        return;
                    }
                    else
                    {
                        n.IsError = true;
                    }
                }
                // After a full pass with no success the user is told no server is reachable and
                // the pass repeats without limit; from the fifth pass, with logging allowed, the
                // dialog offers to share the log instead.
                if (!success)
                {
                    tryCount++;

                    bool shareLog = false;
                    if (tryCount >= 5 && GlobalData.Instance.AllowLog)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => {
                            shareLog = await DisplayAlert("提示信息", "所有服务器无法访问", "分享日志", "重新尝试");
                        });
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => {
                            await DisplayAlert("提示信息", "所有服务器无法访问", "重新尝试");
                        });
                    }
                    if (shareLog)
                    {
                        await LocalShareCurrentLog();
                    }
                }

            }
            // Only the first check prompts for updates: state 1 lets the user open the update URL
            // and quit, or postpone; state 2 opens it and quits unconditionally. Later checks
            // upload client info instead.
            if (firstCheck)
            {
                if (GlobalData.Instance.UpdateState == "1")
                {
                    // The dialog is awaited, so verification does not return until the user
                    // answers.
                    await Task.Run(async () => {
                        await MainThread.InvokeOnMainThreadAsync(async () => {

                            var update = await DisplayAlert("提示信息", GlobalData.Instance.UpdateDesc, "立即更新", "以后再说");
                            if (update)
                            {
                                try
                                {
                                    await Browser.OpenAsync(GlobalData.Instance.UpdateUrl, BrowserLaunchMode.External);
                                }catch(Exception e)
                                {
                                    logger.Error(e, e.Message);
                                }
                                commonService.Quit();
                            }
                        });
                    });
                }
                else if (GlobalData.Instance.UpdateState == "2")
                {
                    await Task.Run(async () => {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {

                            await DisplayAlert("提示信息", GlobalData.Instance.UpdateDesc, "立即更新");
                            try
                            {
                                await Browser.OpenAsync(GlobalData.Instance.UpdateUrl, BrowserLaunchMode.External);
                            }
                            catch (Exception)
                            {
                            }
                            commonService.Quit();
                        });
                    });
                }
            }
            else
            {
                ClientInfoUpload();
            }
            pauseTime = false;
        }


        private async Task<int> ClientVersionVerify(string serverUrl)
        {
            ServerRequest req = new ServerRequest();
            // One handshake against one server, encrypted and signed with the default key index, a
            // 10-second timeout and session cookies requested. Returns 2 on acceptance, 1 when the
            // server answers but rejects the client, 0 when the call itself fails.
            req.Url = serverUrl + GlobalData.ClientVerifyUrl;
            req.RequestId = Utils.GetNewGuid();
            req.Timestamp = GetJavaTimestamp();
            req.Data = "clientId=" + GlobalData.Instance.ClientId + "&clientSign=" + GlobalData.Instance.ClientSign;
            req.ZipFlag = "0";
            req.EncryptMethod = "1";
            req.EncryptParam = GlobalData.Instance.GetDefaultEncKeyIndex();
            req.SignMethod = "1";
            req.SignParam = GlobalData.Instance.GetDefaultEncKeyIndex();

            req.ClientType = GlobalData.Instance.GetClientType();
            req.ClientVersion = GlobalData.Instance.GetClientVersion();

            var ret = await CallServer(serverUrl, req, 10, true);

            if (ret.Code == "0000")
            {
                // Cookies from this answer become the session cookies used by PageRedirect and
                // later calls; the JSESSIONID cookie is also kept separately.
                GlobalData.Instance.LastSessionCookies = ret.ReturnCookies;
                foreach (Cookie cookieItem in ret.ReturnCookies)
                {
                    if (cookieItem.Name == "JSESSIONID")
                    {
                        GlobalData.Instance.LastJSessionCookie = cookieItem;
                        break;
                    }
                }

                logger.Debug("get session count = [" + ret.ReturnCookies.Count + "]");

                // Response JSON property names are matched case-insensitively.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                ClientVersionCheckResponse check = JsonSerializer.Deserialize<ClientVersionCheckResponse>(ret.Data, options);

                if (check.Success)
                {
                    // Both key maps are replaced by the single key pair the server issued, and
                    // update state, description and URL are stored for the caller's prompt.
                    GlobalData.Instance.RuntimeEncKeys.Clear();
                    GlobalData.Instance.RuntimeSignKeys.Clear();
                    GlobalData.Instance.RuntimeEncKeys.Add(check.SecretName, check.SecretValue);
                    GlobalData.Instance.RuntimeSignKeys.Add(check.SignName, check.SignValue);
                    GlobalData.Instance.UpdateState = check.UpdateStatu;
                    GlobalData.Instance.UpdateDesc = check.UpdateDesc;
                    GlobalData.Instance.UpdateUrl = check.UpgradeUrl;

                    // The server list is replaced by the returned channels with one trailing slash
                    // removed, e.g. x/ becomes x, so request paths can be appended directly.
                    GlobalData.Instance.RuntimeServerUrlsClear();
                    foreach (var channel in check.ChannelList)
                    {
                        var channelUrl = channel.Value;
                        if (channelUrl.EndsWith("/"))
                        {
                            channelUrl = channelUrl.Substring(0, channelUrl.Length - 1);
                        }
                        GlobalData.Instance.RuntimeServerUrlsAdd(channel.Name, channelUrl);
                        logger.Debug("add server url: " + channel.Name + "=" + channelUrl);
                    }
                    return 2;
                }
                else
                {
                    logger.Debug(ret.Data);
                    return 1;
                }

            }
            return 0;
        }

        private async Task ClientInfoUpload()
        {

            ClientInfo ci = new ClientInfo();
            fillClientInfo(ci);

            // Each of the 18 values is URL-encoded and joined as p1=...&...&p18=...; the upload
            // uses the current server and runtime keys, and its response is not inspected.
            string data = "";
            data = data + "p1=" + HttpUtility.UrlEncode(ci.p1);
            data = data + "&p2=" + HttpUtility.UrlEncode(ci.p2);
            data = data + "&p3=" + HttpUtility.UrlEncode(ci.p3);
            data = data + "&p4=" + HttpUtility.UrlEncode(ci.p4);
            data = data + "&p5=" + HttpUtility.UrlEncode(ci.p5);
            data = data + "&p6=" + HttpUtility.UrlEncode(ci.p6);
            data = data + "&p7=" + HttpUtility.UrlEncode(ci.p7);
            data = data + "&p8=" + HttpUtility.UrlEncode(ci.p8);
            data = data + "&p9=" + HttpUtility.UrlEncode(ci.p9);
            data = data + "&p10=" + HttpUtility.UrlEncode(ci.p10);
            data = data + "&p11=" + HttpUtility.UrlEncode(ci.p11);
            data = data + "&p12=" + HttpUtility.UrlEncode(ci.p12);
            data = data + "&p13=" + HttpUtility.UrlEncode(ci.p13);
            data = data + "&p14=" + HttpUtility.UrlEncode(ci.p14);
            data = data + "&p15=" + HttpUtility.UrlEncode(ci.p15);
            data = data + "&p16=" + HttpUtility.UrlEncode(ci.p16);
            data = data + "&p17=" + HttpUtility.UrlEncode(ci.p17);
            data = data + "&p18=" + HttpUtility.UrlEncode(ci.p18);

            string url = GlobalData.Instance.CurrentServerUrlPrefix + GlobalData.ClientInfoUploadUrl;
            string signType = "1";
            string encType = "1";

            var req = new ServerRequest();
            req.Url = url;
            req.RequestId = Utils.GetNewGuid();
            req.Timestamp = GetJavaTimestamp();
            req.Data = data;
            req.ZipFlag = "0";
            req.EncryptMethod = encType;
            req.EncryptParam = GlobalData.Instance.RuntimeEncKeys.Keys.First();
            req.SignMethod = signType;
            req.SignParam = GlobalData.Instance.RuntimeSignKeys.Keys.First();

            req.ClientType = GlobalData.Instance.GetClientType();
            req.ClientVersion = GlobalData.Instance.GetClientVersion();

            var res = await CallServer(GlobalData.Instance.CurrentServerUrlPrefix, req, GlobalData.SERVER_CALL_TIMEOUT);
        }

        private ServerResponse ParseServerResponse(string response)
        {
            ServerResponse m = new ServerResponse();

            // Splits an ampersand-separated body and each pair at its first =, a pair with nothing
            // after = giving an empty value. A leading quote on a name and a trailing quote on a
            // value are stripped, so a JSON-quoted body still parses; values are not URL-decoded
            // and unknown names are ignored.
            string[] elements = response.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var m1 in elements)
            {
                string[] eles2 = m1.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (eles2.Length == 0)
                {
                    continue;
                }
                string name = eles2[0];
                if (name.StartsWith("\""))
                {
                    name = name.Substring(1);
                }
                string value = "";
                if (eles2.Length > 1)
                {
                    value = eles2[1];
                    if (value.EndsWith("\""))
                    {
                        value = value.Substring(0, value.Length - 1);
                    }
                }
                if (name == "d1")
                {
                    m.RequestId = value;
                }
                else if (name == "d2")
                {
                    m.Timestamp = value;
                }
                else if (name == "d3")
                {
                    m.ZipFlag = value;
                }
                else if (name == "d4")
                {
                    m.EncryptMethod = value;
                }
                else if (name == "d5")
                {
                    m.EncryptParam = value;
                }
                else if (name == "d6")
                {
                    m.SignMethod = value;
                }
                else if (name == "d10")
                {
                    m.SignParam = value;
                }
                else if (name == "d9")
                {
                    m.Data = value;
                }
                else if (name == "code")
                {
                    m.Code = value;
                }
                else if (name == "msg")
                {
                    m.Msg = value;
                }
            }
            return m;
        }

        private async Task<ServerResponse> CallServer(string baseAddress, ServerRequest request, int timeout, bool querySessionId = false)
        {
            if(baseAddress.StartsWith(GlobalData.GUOMI_PREFIX))
            {
                baseAddress = baseAddress.Replace(GlobalData.GUOMI_PREFIX, "https://");
                request.Url = request.Url.Replace(GlobalData.GUOMI_PREFIX, "https://");
                request.IsGuomiServer = true;
            }
            else
            {
                request.IsGuomiServer = false;
            }

            return await CallNormalServer(baseAddress, request, timeout, querySessionId);
        }




        private async Task<ServerResponse> CallGuomiServer(string baseAddress, ServerRequest request, int timeout, bool querySessionId = false)
        {
            // Builds the same d1..d10 and d99 fields as CallNormalServer but URL-encodes each
            // value before handing them to imssdkService, joins stored cookies with commas, parses
            // the reply with ParseServerResponse, and keeps cookies whenever the HTTP status is
            // 200.
            ServerResponse res = new ServerResponse();
            try
            {
                string data = request.Data;
                if (request.EncryptMethod == "1")
                {
                    data = await SecurityUtils.Encrypt(GlobalData.Instance.GetEncKey(request.EncryptParam), request.Data);
                }
                else
                {
                    data = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Data));
                }
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("d1", request.RequestId);
                postData.Add("d2", request.Timestamp);
                postData.Add("d3", request.ZipFlag);
                postData.Add("d4", request.EncryptMethod);
                postData.Add("d5", request.EncryptParam);
                postData.Add("d6", request.SignMethod);
                postData.Add("d7", request.ClientType);
                postData.Add("d8", request.ClientVersion);
                postData.Add("d9", data);
                postData.Add("d10", request.SignParam);
                if (request.SignMethod == "1")
                {
                    postData.Add("d99", GetSignMessage(postData, GlobalData.Instance.GetSignKey(request.SignParam)));
                }
                else if (request.SignMethod == "3")
                {
                    var d99 = await imssdkService.Sign(request.SafeSignParam, GetSignText(postData));
                    postData.Add("d99", d99);
                }

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("clientType", request.ClientType);
                headers.Add("clientVersion", request.ClientVersion);

                Dictionary<string, string> postData1 = new Dictionary<string, string>();
                foreach (var pone in postData.Keys)
                {
                    postData1.Add(pone, HttpUtility.UrlEncode(postData[pone]));
                }
                string JSESSIONIDs = "";
                if (!querySessionId)
                {
                    if (GlobalData.Instance.LastSessionCookies != null)
                    {
                        foreach (Cookie cookieItem in GlobalData.Instance.LastSessionCookies)
                        {
                            if (JSESSIONIDs != "") JSESSIONIDs += ",";
                            JSESSIONIDs = JSESSIONIDs + cookieItem.Name + "=" + cookieItem.Value;
                        }
                    }
                }

                PostResponse response = await imssdkService.PostUrlToString(baseAddress, request.Url, postData1, headers, null, JSESSIONIDs, querySessionId, timeout);
                if (response.ResponseCode == 200)
                {
                    res = this.ParseServerResponse(response.ResponseData);

                    if (res.Code == "0000" && res.Data != null)
                    {
                        byte[] srcData;

                        if (res.EncryptMethod == "1")
                        {

                            srcData = await SecurityUtils.Decrypt(GlobalData.Instance.GetEncKey(res.EncryptParam), res.Data);
                        }
                        else
                        {
                            srcData = Convert.FromBase64String(res.Data);
                        }
                        if (res.ZipFlag == "1")
                        {
                            srcData = SecurityStoreUtils.Decompress(srcData);
                        }
                        res.Data = Encoding.UTF8.GetString(srcData);

                    }
                    res.ReturnCookies = response.ResponseCookies;
                }
                else
                {
                    res.Code = "1999";
                    res.Msg = "服务器调用失败";
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "服务器调用失败: " + e.Message);
                res.Code = "1999";
                res.Msg = "服务器调用失败";
            }
            return res;
        }

        private async Task<ServerResponse> CallNormalServer(string baseAddress, ServerRequest request, int timeout, bool querySessionId = false)
        {
            ServerResponse res = new ServerResponse();
            try
            {
                string data = request.Data;
                // Encryption method 1 encrypts the body with the key named by EncryptParam; any
                // other value sends it as Base64 of its UTF-8 bytes.
                if (request.EncryptMethod == "1")
                {
                    data = await SecurityUtils.Encrypt(GlobalData.Instance.GetEncKey(request.EncryptParam), request.Data);
                }
                else
                {
                    data = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Data));
                }
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("d1", request.RequestId);
                postData.Add("d2", request.Timestamp);
                postData.Add("d3", request.ZipFlag);
                postData.Add("d4", request.EncryptMethod);
                postData.Add("d5", request.EncryptParam);
                postData.Add("d6", request.SignMethod);
                postData.Add("d7", request.ClientType);
                postData.Add("d8", request.ClientVersion);
                postData.Add("d9", data);
                postData.Add("d10", request.SignParam);
                // d11 is added before signing, so it is covered by the d99 signature.
                if (!string.IsNullOrEmpty(request.SafeSignParam))
                {
                    postData.Add("d11", request.SafeSignParam);
                }
                // d99 is computed last over every non-empty field already present: method 1 uses
                // GetSignMessage's MD5 scheme and method 3 imssdkService with the certificate
                // named by SafeSignParam. Any other method sends no d99.
                if (request.SignMethod == "1")
                {
                    postData.Add("d99", GetSignMessage(postData, GlobalData.Instance.GetSignKey(request.SignParam)));
                }
                else if (request.SignMethod == "3")
                {
                    var d99 = await imssdkService.Sign(request.SafeSignParam, GetSignText(postData));
                    postData.Add("d99", d99);
                }

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("clientType", request.ClientType);
                headers.Add("clientVersion", request.ClientVersion);

                PostResponse response;
                // Requests flagged by CallServer go through imssdkService with stored session
                // cookies joined as name=value pairs separated by semicolons, unless cookies are
                // being requested; others go through the ServerTools instance for the base
                // address.
                if (request.IsGuomiServer)
                {
                    string JSESSIONIDs = "";
                    if (!querySessionId)
                    {
                        if (GlobalData.Instance.LastSessionCookies != null)
                        {
                            foreach (Cookie cookieItem in GlobalData.Instance.LastSessionCookies)
                            {
                                if (JSESSIONIDs != "") JSESSIONIDs += ";";
                                JSESSIONIDs = JSESSIONIDs + cookieItem.Name + "=" + cookieItem.Value;
                            }
                        }
                    }
                    response = await imssdkService.PostUrlToString(baseAddress, request.Url, postData, headers, request.Files == null ? null : request.Files.ToArray(), JSESSIONIDs, querySessionId, timeout);
                }
                else
                {
                    var srv = ServerTools.GetInstance(baseAddress);
                    response = await srv.PostUrlToStringAsync(request.Url, postData, headers, request.Files, querySessionId);
                }

                // Same parsing as ParseServerResponse, done inline on this response.
                var elements = response.ResponseData.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var m1 in elements)
                {
                    string[] eles2 = m1.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (eles2.Length == 0)
                    {
                        continue;
                    }
                    string name = eles2[0];
                    if (name.StartsWith("\""))
                    {
                        name = name.Substring(1);
                    }
                    string value = "";
                    if (eles2.Length > 1)
                    {
                        value = eles2[1];
                        if (value.EndsWith("\""))
                        {
                            value = value.Substring(0, value.Length - 1);
                        }
                    }
                    if (name == "d1")
                    {
                        res.RequestId = value;
                    }
                    else if (name == "d2")
                    {
                        res.Timestamp = value;
                    }
                    else if (name == "d3")
                    {
                        res.ZipFlag = value;
                    }
                    else if (name == "d4")
                    {
                        res.EncryptMethod = value;
                    }
                    else if (name == "d5")
                    {
                        res.EncryptParam = value;
                    }
                    else if (name == "d6")
                    {
                        res.SignMethod = value;
                    }
                    else if (name == "d10")
                    {
                        res.SignParam = value;
                    }
                    else if (name == "d9")
                    {
                        res.Data = value;
                    }
                    else if (name == "code")
                    {
                        res.Code = value;
                    }
                    else if (name == "msg")
                    {
                        res.Msg = value;
                    }
                }
                // Data is decoded only on code 0000: decrypted with the key named in d5 or
                // Base64-decoded, decompressed when d3 is 1, then read as UTF-8. Cookies are
                // recorded only on this success path.
                if (res.Code == "0000" && res.Data != null)
                {
                    byte[] srcData;

                    if (res.EncryptMethod == "1")
                    {
                        srcData = await SecurityUtils.Decrypt(GlobalData.Instance.GetEncKey(res.EncryptParam), res.Data);
                    }
                    else
                    {
                        srcData = Convert.FromBase64String(res.Data);
                    }
                    if (res.ZipFlag == "1")
                    {
                        srcData = SecurityStoreUtils.Decompress(srcData);
                    }
                    res.Data = Encoding.UTF8.GetString(srcData);
                    res.ReturnCookies = response.ResponseCookies;
                }
            }
            catch (Exception e)
            {
                // Any exception, including decoding errors, becomes code 1999, which callers treat
                // as a failed call.
                logger.Error(e, "服务器调用失败: " + e.Message);
                res.Code = "1999";
                res.Msg = "服务器调用失败";
            }

            return res;
        }


        private async void Current_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            // Detaches first so each subscription handles a single modal close; which result
            // branch runs depends on lastNativeCommand, not on the page that closed.
            Xamarin.Forms.Application.Current.ModalPopped -= Current_ModalPopped;
            if (lastNativeCommand.Command == NativeCommand.CommandType.setGesturePassword)
            {
                GesturePasswordPage page = e.Modal as GesturePasswordPage;
                // Replies use quoted status codes, 0000 success, 0001 failure and 0002 cancel,
                // followed by a message and a token.
                if (page.OperateResult == GesturePasswordPage.Result.SetPasswordSkip)
                {
                    //设置取消
                    var secData = "'0002','取消',''";
                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
                else if (page.OperateResult == GesturePasswordPage.Result.SetPasswordSuccess)
                {
                    //设置成功
                    var token = page.PasswordToken;
                    // Each successful set creates a new user token from the password token plus a
                    // GUID, stores both, and returns the new user token, so tokens from earlier
                    // sets no longer match.
                    var nextUserToken = Utils.GetMD5Hash(token + Utils.GetNewGuid());
                    await SecurityStoreUtils.SaveGesturePasswordUserToken(nextUserToken);
                    await SecurityStoreUtils.SaveGesturePasswordToken(token);

                    var secData = "'0000','成功','" + nextUserToken + "'";

                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
            }
            else if (lastNativeCommand.Command == NativeCommand.CommandType.checkGesturePassword)
            {
                GesturePasswordPage page = e.Modal as GesturePasswordPage;
                if (page.OperateResult == GesturePasswordPage.Result.ValidPasswordSuccess)
                {
                    //验证成功
                    var userToken = await SecurityStoreUtils.ReadGesturePasswordUserToken();
                    // On success the stored user token goes back to the page, which is how it
                    // identifies the user.
                    var secData = "'0000','成功','" + userToken + "'";

                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
                else if (page.OperateResult == GesturePasswordPage.Result.ValidPasswordSkip)
                {
                    //用户取消,继续跳过验证
                    var secData = "'0002','取消',''";
                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
                else if (page.OperateResult == GesturePasswordPage.Result.ValidPasswordForget)
                {
                    //忘记密码
                    var oldToken = await SecurityStoreUtils.ReadGesturePasswordUserToken();
                    // Forgetting the pattern clears both tokens and reports failure with the old
                    // user token, so the page can still tell which user it was.
                    await SecurityStoreUtils.SaveGesturePasswordUserToken("");
                    await SecurityStoreUtils.SaveGesturePasswordToken("");

                    var secData = "'0001','失败','" + oldToken + "'";
                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
                else if (page.OperateResult == GesturePasswordPage.Result.ValidPasswordChange)
                {
                    //切换账户
                    var userToken = await SecurityStoreUtils.ReadGesturePasswordUserToken();
                    // Switching account and failed validation both report failure with the current
                    // user token and leave the stored tokens untouched.
                    var secData = "'0001','失败','" + userToken + "'";

                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
                else if (page.OperateResult == GesturePasswordPage.Result.ValidPasswordFail)
                {
                    //验证失败
                    var userToken = await SecurityStoreUtils.ReadGesturePasswordUserToken();
                    var secData = "'0001','失败','" + userToken + "'";

                    var js = lastNativeCommand.CallBack + "(" + secData + ")";
                    Eval(js);
                }
            }
        }

        private void Eval(string js)
        {
            // Every reply is logged at debug level before evaluation, including any data it
            // carries.
            logger.Debug(js);
            webview.Eval(js);
        }

        private static string ToJsString(string value)
        {
            // JSON serialization yields a double-quoted, escaped JavaScript string literal, e.g.
            // the text a"b becomes "a\"b", and null is sent as an empty string literal.
            return JsonSerializer.Serialize(value ?? "");
        }

        public void NotifyPageResume()
        {
            // The page's resume hook is called only once home is shown; before that the event is
            // just logged.
            if (welcomeFinished && userShowHome && GlobalData.Instance.InitFinished)
            {
                logger.Debug("notify page onResume!");
                string js = "teltevanCommon.pageEventNotify('onResume')";
                Eval(js);
            }
            else
            {
                logger.Debug("??? not");
            }
        }

        async void ContentPage_Appearing(System.Object sender, System.EventArgs e)
        {
            logger.Debug("ContentPage_Appearing");
            // When logging is allowed, every appearance first offers to share the log, and on the
            // first appearance initialization waits for that answer.
            if (GlobalData.Instance.AllowLog)
            {
                var yes = await DisplayAlert("提示信息", "是否要分享日志", "分享日志","取消");
                if (yes)
                {
                    await LocalShareCurrentLog();
                }
            }
            // InitData runs only on the first appearance.
            if (!inited)
            {
                inited = true;
                await InitData();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void ButtonBack_Clicked(System.Object sender, System.EventArgs e)
        {
            logger.Debug("button back clicked");
            // The result is ignored, so the toolbar back button never falls through to system
            // behaviour.
            GoPrePage();
        }

        async void ButtonShare_Clicked(System.Object sender, System.EventArgs e)
        {
            logger.Debug("button share clicked");
            // Builds a synthetic text share from the toolbar's share info, with summary and URL
            // concatenated without a separator.
            if(navigateBarConfig!=null && navigateBarConfig.shareInfoView!=null)
            {
                NativeCommand cmd = new NativeCommand();
                cmd.Command = NativeCommand.CommandType.share;
                cmd.Params = new Dictionary<string, string>();
                cmd.Params["shareType"] = "0";
                cmd.Params["shareTitle"] = navigateBarConfig.shareInfoView.title;
                cmd.Params["shareParam"] = navigateBarConfig.shareInfoView.summary + navigateBarConfig.shareInfoView.url;

                await LocalShare(cmd);

            }
        }

        private bool GoPrePage()
        {
            logger.Debug("lastVisitUrl="+lastVisitUrl);
            // On the index or privacy page back is not handled here; false lets the system handle
            // it.
            if(lastVisitUrl.StartsWith(GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl))
            {
                return false;
            }
            if(lastVisitUrl.StartsWith(GlobalData.Instance.PageUrlPrefix + GlobalData.PrivacyProtocolUrl))
            {
                return false;
            }
            // Otherwise back is always consumed: the WebView goes back when it can, or the index
            // page is loaded.
            if (webview.CanGoBack)
            {
                MainThread.BeginInvokeOnMainThread(() => {
                    webview.GoBack();
                });
                return true;
            }
            else
            {
                this.PageRedirect(GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl);
                return true;
            }
        }

        private void RefreshTitleBarByUrl(string url)
        {
            
            // lastVisitUrl is recorded before the null check so bridge gating and back handling
            // work even without init config.
            lastVisitUrl = url;
            bool refreshRequired = false;
            if(GlobalData.Instance.InitConfig == null)
            {
                return;
            }
            // Toolbar entries are tried in list order and the first match wins: page type empty or
            // 0 needs the exact URL or the URL with one trailing slash, 1 a prefix, 2 a regular
            // expression match anywhere in the URL.
            foreach (var item in GlobalData.Instance.InitConfig.ToolBarConfigList)
            {
                if (string.IsNullOrEmpty(item.pageType) || item.pageType == "0")
                {
                    if (url == item.pageUrl || url == (item.pageUrl + "/"))
                    {
                        if (navigateBarConfig != item)
                        {
                            navigateBarConfig = item;
                            refreshRequired = true;
                        }
                        break;
                    }
                }
                else if (item.pageType == "1")
                {
                    if (url.StartsWith(item.pageUrl))
                    {
                        if (navigateBarConfig != item)
                        {
                            navigateBarConfig = item;
                            refreshRequired = true;
                        }
                        break;
                    }
                }
                else if (item.pageType == "2")
                {
                    Regex reg = new Regex(item.pageUrl);
                    if (reg.IsMatch(url))
                    {
                        if (navigateBarConfig != item)
                        {
                            navigateBarConfig = item;
                            refreshRequired = true;
                        }
                        break;
                    }
                }
            }
            try
            {
                // Any URL under PageUrlPrefix, compared case-insensitively, hides the native bar
                // even if an entry matched above; a URL outside the prefix that matches nothing
                // keeps the previous bar.
                if (url.StartsWith(GlobalData.Instance.PageUrlPrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (navigateBarConfig != null)
                    {
                        navigateBarConfig = null;
                        refreshRequired = true;
                    }
                }
            }catch(Exception e)
            {
                logger.Error(e, "RefreshTitleBarByUrl error: " + e.Message);
            }
            
            // The bar is redrawn only when the chosen entry changed.
            if (refreshRequired)
            {
                RefreshTitleBar();
            }
        }

        private void RefreshTitleBar()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // showFlag false hides the bar; otherwise title, background colour from the hex
                // code, back button (only when showBack is true) and share button (only with share
                // info) are applied.
                if (navigateBarConfig == null)
                {
                    navigateBar.IsVisible = false;
                }
                else if (navigateBarConfig.showFlag == "false")
                {
                    navigateBar.IsVisible = false;
                }
                else
                {
                    this.navigateBarTitle.Text = navigateBarConfig.pageTitle;
                    this.navigateBar.BackgroundColor = Color.FromHex(navigateBarConfig.colorCode);
                    this.buttonBack.IsVisible = (navigateBarConfig.showBack == "true");
                    this.navigateBar.IsVisible = true;
                    this.buttonShare.IsVisible = (navigateBarConfig.shareInfoView != null);
                }
            });
        }

        private bool NeedTransferUrl(string url)
        {
            bool ret = false;
            if (GlobalData.Instance.InitConfig.TransferUrl != null)
            {
                string[] urls = GlobalData.Instance.InitConfig.TransferUrl.Split(new char[] { ',' });
                foreach (string curl in urls)
                {
                }
            }
            return ret;
        }

        private bool NeedOpenBySystem(string url)
        {
            bool ret = false;
            
            // Each pattern is a regular expression tested with IsMatch, so unanchored patterns
            // match anywhere in the URL; the first match sends the URL to the external browser.
            if (GlobalData.Instance.InitConfig.NeedSystemLoadUrls != null)
            {
                foreach (var curl in GlobalData.Instance.InitConfig.NeedSystemLoadUrls)
                {
                    Regex r = new Regex(curl);
                    if (r.IsMatch(url))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        void AdImage_Tapped(System.Object sender, System.EventArgs e)
        {
            // If the index is already loaded and a jump URL exists, the ad opens immediately;
            // otherwise jumpToAd lets InitData pick the jump URL as the first page. Either way the
            // tap also acts as the go-home button.
            this.jumpToAd = true;
            //启动时已经打开首页，直接跳转到广告页
            if (lastVisitUrl.StartsWith(GlobalData.Instance.PageUrlPrefix + GlobalData.IndexUrl)
                && GlobalData.Instance.InitConfig.OpenPageConfig != null && !string.IsNullOrEmpty(GlobalData.Instance.InitConfig.OpenPageConfig.JumpUrl))
            {
                PageRedirect(GlobalData.Instance.InitConfig.OpenPageConfig.JumpUrl);
            }
            ButtonGoHome_Clicked(sender, e);
        }
    }
}
