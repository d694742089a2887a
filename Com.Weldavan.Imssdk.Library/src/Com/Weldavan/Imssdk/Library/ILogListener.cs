using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Weldavan.Imssdk.Library {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.weldavan.imssdk.library']/interface[@name='LogListener']"
	[Register ("com/weldavan/imssdk/library/LogListener", "", "Com.Weldavan.Imssdk.Library.ILogListenerInvoker")]
	public interface ILogListener : IJavaObject, IDisposable, IJavaPeerable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weldavan.imssdk.library']/interface[@name='LogListener']/method[@name='debug' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("debug", "(Ljava/lang/String;)V", "GetDebug_Ljava_lang_String_Handler:Com.Weldavan.Imssdk.Library.ILogListenerInvoker, IMSSdk_Android_Binding")]
		void Debug (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weldavan.imssdk.library']/interface[@name='LogListener']/method[@name='error' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("error", "(Ljava/lang/String;)V", "GetError_Ljava_lang_String_Handler:Com.Weldavan.Imssdk.Library.ILogListenerInvoker, IMSSdk_Android_Binding")]
		void Error (string p0);

	}
}
