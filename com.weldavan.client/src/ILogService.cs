/*
 * Declares one hook that sets up logging from an assembly.
 */
using System.Reflection;
using Xamarin.Forms;

namespace com.weldavan.client
{
    public interface ILogService
    {
        void Initialize(Assembly assembly, string assemblyName);
    }
}
