/*
 * Declares a Button subtype with no added behavior of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.weldavan.client
{
    public class WeldavanButton : Button
    {
        public WeldavanButton() : base()
        {
        }
    }
}
