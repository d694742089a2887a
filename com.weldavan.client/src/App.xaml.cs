/*
 * Builds the app's root navigation around one MainPage, hides and shows that page across sleep and
 * resume, and turns incoming app links into page redirects. State is shared through the GlobalData
 * singleton. OnStart clears SystemReady. The app-link handler then waits until other code sets
 * that flag back to true. Only then does it parse the link's query and hand the decoded target to
 * MainPage.PageRedirect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using System.Diagnostics;

namespace com.weldavan.client
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {

        /// <summary>
        /// Kept separately because the MainPage property holds the NavigationPage wrapper, and the
        /// lifecycle handlers need this inner page.
        /// </summary>
        private MainPage appMainPage = null;

        private ICommonService commonService = null;
        private readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public App()
        {
            InitializeComponent();
            appMainPage = new MainPage();
            this.MainPage = new NavigationPage(appMainPage);

            // Resolved from the platform's DependencyService; OnSleep uses it to close the soft
            // keyboard.
            commonService = DependencyService.Get<ICommonService>();
        }

        protected override void OnStart()
        {
            // Resets readiness on each start so a link that arrives early waits below instead of
            // redirecting too soon.
            GlobalData.Instance.SystemReady = false;

            logger.Debug("App onStart");
        }

        protected override void OnSleep()
        {
            logger.Debug("App OnSleep");
            commonService.CloseSoftKeyboard();
            appMainPage.IsVisible = false;
        }

        protected override void OnResume()
        {
            logger.Debug("App OnResume");
            appMainPage.IsVisible = true;
            appMainPage.NotifyPageResume();
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {

            // Cleared first so a link that is rejected or has no target leaves no stale value
            // behind.
            GlobalData.Instance.AppLinkUrl = null;
            if (uri != null)
            {
                logger.Debug("receive AppLink: " + uri.ToString());


                logger.Debug("system is ready: " + GlobalData.Instance.SystemReady.ToString());

                // Polls on a thread-pool thread until SystemReady turns true, then resumes here;
                // if the flag is never set, this handler never continues.
                await Task.Run(() => {
                    while (true)
                    {
                        if (GlobalData.Instance.SystemReady)
                            break;
                    }
                });

                string strUrl = uri.ToString();
                if(strUrl.StartsWith("jalmera://"))
                {
                    strUrl = strUrl.Replace("jalmera://", "https://");
                }
                if (GlobalData.Instance.IsPageUrl(strUrl))
                {
                    // The query comes from the original uri, not from the rewritten string, so the
                    // rewrite does not affect it.
                    string strQuery = uri.Query;
                    if (!string.IsNullOrEmpty(strQuery))
                    {
                        if (strQuery.StartsWith("?"))
                            strQuery = strQuery.Substring(1);

                        Dictionary<string, string> reqDic = new Dictionary<string, string>();
                        string[] queryArr = strQuery.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in queryArr)
                        {
                            // Splits only at the first '=', so a value may itself contain '=',
                            // e.g. "p=a=b" gives key "p" and value "a=b".
                            string[] arr = item.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (arr.Length >= 2 && !string.IsNullOrEmpty(arr[0]) && !string.IsNullOrEmpty(arr[1]))
                            {
                                // Keys are lower-cased, and a later duplicate replaces an earlier
                                // one.
                                if (reqDic.ContainsKey(arr[0].ToLower()))
                                    reqDic.Remove(arr[0].ToLower());
                                reqDic.Add(arr[0].ToLower(), HttpUtility.UrlDecode(arr[1], Encoding.UTF8));

                            }
                            else if (arr.Length >= 1)
                            {
                                // A key with no value, such as "p=", is stored with an empty
                                // string.
                                reqDic[arr[0].ToLower()] = "";
                              }
                        }

                        string action = "";
                        string param = "";
                        // TryGetValue leaves null when a key is absent, which the IsNullOrEmpty
                        // checks below handle.
                        reqDic.TryGetValue("a", out action);
                        reqDic.TryGetValue("p", out param);

                        logger.Debug("receive action = " + action + ";" + param);

                        if (string.IsNullOrEmpty(action) || action == "jump")
                        {
                            if (!string.IsNullOrEmpty(param))
                            {
                                GlobalData.Instance.AppLinkUrl = param;
                                appMainPage.PageRedirect(param);
                            }
                        }



                    }

                }

            }

            base.OnAppLinkRequestReceived(uri);
        }

    }
}
