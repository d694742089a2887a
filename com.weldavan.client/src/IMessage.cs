/*
 * Declares long and short on-screen alerts that show a message.
 */
using Xamarin.Forms;

namespace com.weldavan.client
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
