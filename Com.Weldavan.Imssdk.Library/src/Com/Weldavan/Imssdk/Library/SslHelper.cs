/*
 * Wraps the Java class com/weldavan/imssdk/library/SslHelper, built from a string passed as
 * serverCertContent, and exposes its postUrlToString call to managed code. Outgoing calls turn the
 * strings, the two string dictionaries and the string array into JNI local references. They then
 * invoke the Java method through the shared _members table and wrap the returned Java Result
 * object. Incoming calls, used when a managed subclass overrides PostUrlToString, arrive at
 * n_PostUrlToString, which rebuilds the managed arguments, runs the override and hands Java a
 * local reference to its result. In both directions the uploadFiles array is copied back after the
 * call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Weldavan.Imssdk.Library {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SslHelper']"
	[global::Android.Runtime.RegisterAttribute ("com/weldavan/imssdk/library/SslHelper", DoNotGenerateAcw=true)]
	public class SslHelper : global::Java.Lang.Object {
		/// <summary>
		/// JNI lookup table shared by every instance. The constructor and PostUrlToString resolve
		/// Java IDs through it, so the class path must match the Java class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/weldavan/imssdk/library/SslHelper", typeof (SslHelper));
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name this layer's Java class and managed type. Calls
		/// from managed subclasses therefore still bind to this class's Java methods.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer decides whether this wrapper owns the given
		/// reference.
		/// </summary>
		protected SslHelper (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SslHelper']/constructor[@name='SslHelper' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe SslHelper (string serverCertContent)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a Java object is already attached to this wrapper.
			if (Handle != IntPtr.Zero)
				return;

			// The string becomes a Java string whose local reference is released in finally,
			// whether or not construction throws.
			IntPtr native_serverCertContent = Android.Runtime.JNIEnv.NewString (serverCertContent);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_serverCertContent);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", ((object) this).GetType (), __args);
				// The handle must be set before FinishCreateInstance runs the Java constructor on
				// it.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				Android.Runtime.JNIEnv.DeleteLocalRef (native_serverCertContent);
			}
		}

		/// <summary>
		/// Delegate for Java-to-managed calls of postUrlToString, built on first request by the
		/// handler below and then reused.
		/// </summary>
		static Delegate cb_postUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ;
		#pragma warning disable 1591

		/// <summary>
		/// Named in the Register attribute on PostUrlToString, so the runtime can route Java calls
		/// to a managed override through n_PostUrlToString.
		/// </summary>
		static Delegate GetPostUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJHandler ()
		{
			if (cb_postUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ == null)
				cb_postUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLLLLZJ_L) n_PostUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ);
			return cb_postUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ;
		}

		/// <summary>
		/// Entry point from Java. All reference arguments are read with DoNotTransfer, so they stay
		/// owned by the Java caller.
		/// </summary>
		static IntPtr n_PostUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJ (IntPtr jnienv, IntPtr native__this, IntPtr native_urlPrefix, IntPtr native_url, IntPtr native_data, IntPtr native_headers, IntPtr native_uploadFiles, IntPtr native_cookies, bool querySessionId, long timeout)
		{
			global::Com.Weldavan.Imssdk.Library.SslHelper __this = global::Java.Lang.Object.GetObject<global::Com.Weldavan.Imssdk.Library.SslHelper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string urlPrefix = Android.Runtime.JNIEnv.GetString (native_urlPrefix, JniHandleOwnership.DoNotTransfer);
			string url = Android.Runtime.JNIEnv.GetString (native_url, JniHandleOwnership.DoNotTransfer);
			// Exposes the Java maps as managed string dictionaries for the override.
			global::System.Collections.Generic.IDictionary<string, string> data = global::Android.Runtime.JavaDictionary<string, string>.FromJniHandle (native_data, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.IDictionary<string, string> headers = global::Android.Runtime.JavaDictionary<string, string>.FromJniHandle (native_headers, JniHandleOwnership.DoNotTransfer);
			// Copied into a managed string array; the copy-back after the call carries any edits
			// made by the override.
			string[] uploadFiles = (string[]) Android.Runtime.JNIEnv.GetArray (native_uploadFiles, JniHandleOwnership.DoNotTransfer, typeof (string));
			string cookies = Android.Runtime.JNIEnv.GetString (native_cookies, JniHandleOwnership.DoNotTransfer);
			var __ret = __this.PostUrlToString (urlPrefix, url, data, headers, uploadFiles, cookies, querySessionId, timeout);
			// The result is turned into a local reference before the array copy-back, and that
			// reference is what Java receives as the return value.
			IntPtr __dest = Android.Runtime.JNIEnv.ToLocalJniHandle (__ret);
			if (uploadFiles != null)
				Android.Runtime.JNIEnv.CopyArray (uploadFiles, native_uploadFiles);
			return __dest;
		}
		#pragma warning restore 1591

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SslHelper']/method[@name='postUrlToString' and count(parameter)=8 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.util.HashMap&lt;java.lang.String, java.lang.String&gt;'] and parameter[4][@type='java.util.HashMap&lt;java.lang.String, java.lang.String&gt;'] and parameter[5][@type='java.lang.String[]'] and parameter[6][@type='java.lang.String'] and parameter[7][@type='boolean'] and parameter[8][@type='long']]"
		[Register ("postUrlToString", "(Ljava/lang/String;Ljava/lang/String;Ljava/util/HashMap;Ljava/util/HashMap;[Ljava/lang/String;Ljava/lang/String;ZJ)Lcom/weldavan/imssdk/library/Result;", "GetPostUrlToString_Ljava_lang_String_Ljava_lang_String_Ljava_util_HashMap_Ljava_util_HashMap_arrayLjava_lang_String_Ljava_lang_String_ZJHandler")]
		public virtual unsafe global::Com.Weldavan.Imssdk.Library.Result PostUrlToString (string urlPrefix, string url, global::System.Collections.Generic.IDictionary<string, string> data, global::System.Collections.Generic.IDictionary<string, string> headers, string[] uploadFiles, string cookies, bool querySessionId, long timeout)
		{
			// Each string argument becomes a local reference, and the finally block deletes each
			// one.
			IntPtr native_urlPrefix = Android.Runtime.JNIEnv.NewString (urlPrefix);
			IntPtr native_url = Android.Runtime.JNIEnv.NewString (url);
			// Converts each dictionary to a local reference to a Java map, matching the
			// java/util/HashMap parameters in the Java signature.
			IntPtr native_data = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (data);
			IntPtr native_headers = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (headers);
			IntPtr native_uploadFiles = Android.Runtime.JNIEnv.NewArray (uploadFiles);
			IntPtr native_cookies = Android.Runtime.JNIEnv.NewString (cookies);
			try {
				// Eight slots in the order of the Java signature: two strings, two maps, the
				// string array, cookies, the boolean and the long.
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue (native_urlPrefix);
				__args [1] = new JniArgumentValue (native_url);
				__args [2] = new JniArgumentValue (native_data);
				__args [3] = new JniArgumentValue (native_headers);
				__args [4] = new JniArgumentValue (native_uploadFiles);
				__args [5] = new JniArgumentValue (native_cookies);
				__args [6] = new JniArgumentValue (querySessionId);
				__args [7] = new JniArgumentValue (timeout);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("postUrlToString.(Ljava/lang/String;Ljava/lang/String;Ljava/util/HashMap;Ljava/util/HashMap;[Ljava/lang/String;Ljava/lang/String;ZJ)Lcom/weldavan/imssdk/library/Result;", this, __args);
				// TransferLocalRef hands the returned local reference to the Result wrapper. The
				// finally block therefore does not delete it.
				return global::Java.Lang.Object.GetObject<global::Com.Weldavan.Imssdk.Library.Result> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				Android.Runtime.JNIEnv.DeleteLocalRef (native_urlPrefix);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_url);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_headers);
				// Copies any entries the Java side changed back into uploadFiles, then drops the
				// array's local reference.
				if (uploadFiles != null) {
					Android.Runtime.JNIEnv.CopyArray (native_uploadFiles, uploadFiles);
					Android.Runtime.JNIEnv.DeleteLocalRef (native_uploadFiles);
				}
				Android.Runtime.JNIEnv.DeleteLocalRef (native_cookies);
				// Keeps the managed arguments reachable until the Java call and the copy-back are
				// done.
				GC.KeepAlive (data);
				GC.KeepAlive (headers);
				GC.KeepAlive (uploadFiles);
			}
		}

	}
}
