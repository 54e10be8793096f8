using System;
using Android.OS;

namespace Paprika.Shared.Utils
{
    /// <summary>
    /// Runs work on the main (UI) thread through its looper.
    /// </summary>
    public static class Dispatcher
    {
        public static bool IsMainThread()
        {
            return Looper.MyLooper() == Looper.MainLooper;
        }

        public static void Main(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
        }
    }
}
