/*
 * Declares platform-specific services the shared code calls: root detection, system and client
 * identifiers, quitting, cookie and keyboard handling, web view debugging, full-screen exit and
 * screen-capture control.
 */
using Xamarin.Forms;

namespace com.weldavan.client
{
    public interface ICommonService
    {
        bool CheckRoot();
        string GetSystemName();
        string GetClientSign();
        string GetClientId();

        void Quit();


        /// <summary>
        /// 清理所有cookie
        /// </summary>
        void ClearCookies();


        /// <summary>
        /// 关闭软键盘
        /// </summary>
        void CloseSoftKeyboard();

        void SetWebViewDebug(bool IsDebugable);

        void ExitFullScreen();

        void StartMonitorScreen();

        void EnableScreenCapture();

        void DisableScreenCapture();
    }
}
