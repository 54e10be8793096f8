using System;
#if WINDOWS_UWP || __ANDROID__ || __IOS__
#else
using System.Diagnostics;
#endif

namespace Paprika.Shared.Utils;

class Log {
    public static void Info(string message) {
        #if __ANDROID__
        global::Android.Util.Log.Info("Paprika", message);
        #elif __IOS__
        #endif
    }

    public static void Debug(string message) {
        #if __ANDROID__
        global::Android.Util.Log.Debug("Paprika", message);
        #elif __IOS__
        #endif
    }

    public static void Warn(string message) {
        #if __ANDROID__
        global::Android.Util.Log.Warn("Paprika", message);
        #elif __IOS__
        #endif
    }

    public static void Error(string message) {
        #if __ANDROID__
        global::Android.Util.Log.Error("Paprika", message);
        #elif __IOS__
        #endif
    }

    public static void Error(string message, Exception e) {
        Error(message);
        Error(e.ToString());
    }
}
