/*
 * Wraps the Java class com/weldavan/imssdk/library/SignManagerHelper so managed code can create it
 * from an Android Context and call its sign method through JNI. Outgoing calls go through the
 * shared static _members table, which resolves the Java class and method IDs. The constructor
 * creates the Java object and binds its handle to this wrapper. Calls from Java arrive through a
 * delegate that the registered handler builds once and caches; it unwraps the JNI arguments and
 * invokes the virtual Sign. In both directions the plain byte array is copied back after the call,
 * so writes made on either side reach the other.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Weldavan.Imssdk.Library {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SignManagerHelper']"
	[global::Android.Runtime.RegisterAttribute ("com/weldavan/imssdk/library/SignManagerHelper", DoNotGenerateAcw=true)]
	public class SignManagerHelper : global::Java.Lang.Object {
		/// <summary>
		/// JNI lookup table shared by every instance. The constructor and Sign resolve their Java
		/// IDs through it, so the class path string must match the Java class exactly.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/weldavan/imssdk/library/SignManagerHelper", typeof (SignManagerHelper));
		/// <summary>
		/// Raw JNI handle of the Java class, read from the same peer table as the overrides below.
		/// </summary>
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
		/// Together with ThresholdType, tells the binding runtime which Java class and managed type
		/// this wrapper layer stands for. Calls made on instances of managed subclasses still
		/// dispatch to this class's Java methods.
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
		/// Used by the runtime to wrap a Java object that already exists. The transfer value says
		/// whether this wrapper takes over the given reference.
		/// </summary>
		protected SignManagerHelper (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SignManagerHelper']/constructor[@name='SignManagerHelper' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe SignManagerHelper (global::Android.Content.Context context)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means the Java object already exists, so no second Java object is
			// created. This happens, for example, when Java created it and the runtime is
			// attaching this managed peer.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A null context is passed to Java as a null reference (IntPtr.Zero).
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				// Passing the runtime type lets a managed subclass be created as its own Java
				// counterpart rather than as this base class.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", ((object) this).GetType (), __args);
				// Takes over the new local reference as the handle this wrapper keeps. It must be
				// set before FinishCreateInstance runs the Java constructor on that object.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
			} finally {
				// Keeps the context wrapper reachable until the JNI call ends, so its handle
				// cannot be released while Java still uses it.
				GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Marshalling delegate for Java-to-managed calls of sign. It is built on first request and
		/// reused afterwards.
		/// </summary>
		static Delegate cb_sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_;
		#pragma warning disable 1591

		/// <summary>
		/// Named in the Register attribute on Sign. The runtime calls it when binding a managed
		/// subclass, so that Java calls to sign reach n_Sign.
		/// </summary>
		static Delegate GetSign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_Handler ()
		{
			if (cb_sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_ == null)
				cb_sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLIL_V) n_Sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_);
			return cb_sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_;
		}

		/// <summary>
		/// Entry point from Java. It rebuilds managed values from the JNI references without taking
		/// ownership of them, then calls the virtual Sign so that a managed override runs.
		/// </summary>
		static void n_Sign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_userName, IntPtr native_PIN, IntPtr native_plain, int type, IntPtr native_resultListener)
		{
			global::Com.Weldavan.Imssdk.Library.SignManagerHelper __this = global::Java.Lang.Object.GetObject<global::Com.Weldavan.Imssdk.Library.SignManagerHelper> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string userName = Android.Runtime.JNIEnv.GetString (native_userName, JniHandleOwnership.DoNotTransfer);
			string PIN = Android.Runtime.JNIEnv.GetString (native_PIN, JniHandleOwnership.DoNotTransfer);
			byte[] plain = (byte[]) Android.Runtime.JNIEnv.GetArray (native_plain, JniHandleOwnership.DoNotTransfer, typeof (byte));
			global::Com.Weldavan.Imssdk.Library.Result.IResultListener resultListener = global::Java.Lang.Object.GetObject<global::Com.Weldavan.Imssdk.Library.Result.IResultListener> (native_resultListener, JniHandleOwnership.DoNotTransfer);
			__this.Sign (userName, PIN, plain, type, resultListener);
			// Copies the possibly changed managed bytes back into the caller's Java array; a null
			// array is skipped.
			if (plain != null)
				Android.Runtime.JNIEnv.CopyArray (plain, native_plain);
		}
		#pragma warning restore 1591

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weldavan.imssdk.library']/class[@name='SignManagerHelper']/method[@name='sign' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='byte[]'] and parameter[4][@type='int'] and parameter[5][@type='com.weldavan.imssdk.library.Result.ResultListener']]"
		[Register ("sign", "(Ljava/lang/String;Ljava/lang/String;[BILcom/weldavan/imssdk/library/Result$ResultListener;)V", "GetSign_Ljava_lang_String_Ljava_lang_String_arrayBILcom_weldavan_imssdk_library_Result_ResultListener_Handler")]
		public virtual unsafe void Sign (string userName, string PIN, byte[] plain, int type, global::Com.Weldavan.Imssdk.Library.Result.IResultListener resultListener)
		{
			// Each NewString makes a JNI local reference that the finally block deletes, so
			// repeated calls do not fill the local reference table.
			IntPtr native_userName = Android.Runtime.JNIEnv.NewString (userName);
			IntPtr native_PIN = Android.Runtime.JNIEnv.NewString (PIN);
			// Copies plain into a new Java byte array. The Java method works on this array, not on
			// the managed one.
			IntPtr native_plain = Android.Runtime.JNIEnv.NewArray (plain);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (native_userName);
				__args [1] = new JniArgumentValue (native_PIN);
				__args [2] = new JniArgumentValue (native_plain);
				__args [3] = new JniArgumentValue (type);
				// A null listener is sent to Java as a null reference.
				__args [4] = new JniArgumentValue ((resultListener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) resultListener).Handle);
				// Virtual dispatch, so an override of sign in a Java subclass of the object runs.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("sign.(Ljava/lang/String;Ljava/lang/String;[BILcom/weldavan/imssdk/library/Result$ResultListener;)V", this, __args);
			} finally {
				Android.Runtime.JNIEnv.DeleteLocalRef (native_userName);
				Android.Runtime.JNIEnv.DeleteLocalRef (native_PIN);
				if (plain != null) {
					// Copies the Java array's contents back into plain before its reference is
					// dropped. For example, if the Java method overwrites all 4 bytes of a 4-byte
					// array, plain holds the new 4 bytes afterwards.
					Android.Runtime.JNIEnv.CopyArray (native_plain, plain);
					Android.Runtime.JNIEnv.DeleteLocalRef (native_plain);
				}
				// Keeps the array and listener wrappers reachable until the Java call and the
				// copy-back have finished.
				GC.KeepAlive (plain);
				GC.KeepAlive (resultListener);
			}
		}

	}
}
