/*
 * Declares a WebView subtype with no added behavior of its own.
 */
using Xamarin.Forms;


namespace com.weldavan.client
{
    public class WeldavanWebView : WebView
    {
        public WeldavanWebView() : base()
        {

        }
    }
}
