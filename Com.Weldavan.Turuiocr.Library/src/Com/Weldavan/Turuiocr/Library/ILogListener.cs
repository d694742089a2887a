/*
 * Exposes the Java LogListener interface to managed code, routing its debug and error calls
 * through the named invoker type.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Weldavan.Turuiocr.Library {

	[Register ("com/weldavan/turuiocr/library/LogListener", "", "Com.Weldavan.Turuiocr.Library.ILogListenerInvoker")]
	public interface ILogListener : IJavaObject, IDisposable, IJavaPeerable {

		/// <summary>
		/// (Ljava/lang/String;)V is the JNI signature for one String argument and a void return.
		/// </summary>
		[Register ("debug", "(Ljava/lang/String;)V", "GetDebug_Ljava_lang_String_Handler:Com.Weldavan.Turuiocr.Library.ILogListenerInvoker, TuruiOcr_Android_Binding")]
		void Debug (string p0);

		[Register ("error", "(Ljava/lang/String;)V", "GetError_Ljava_lang_String_Handler:Com.Weldavan.Turuiocr.Library.ILogListenerInvoker, TuruiOcr_Android_Binding")]
		void Error (string p0);
	}
}
