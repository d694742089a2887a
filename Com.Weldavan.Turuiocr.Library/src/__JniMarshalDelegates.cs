/// <summary>
/// JNI callback delegate shapes, each taking environment and class handles, then the arguments, and
/// returning void.
/// </summary>
internal delegate void _JniMarshal_PPL_V (nint jnienv, nint klass, nint p0);
internal delegate void _JniMarshal_PPZLL_V (nint jnienv, nint klass, bool p0, nint p1, nint p2);
internal delegate void _JniMarshal_PPZZL_V (nint jnienv, nint klass, bool p0, bool p1, nint p2);
