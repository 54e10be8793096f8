/*
 * Holds any .NET value inside a Java object so it can be passed where the platform needs one.
 */
using System;

namespace Paprika.Android.Utils
{
    public class JavaWrapper<T> : Java.Lang.Object
    {
        public T Value { get; private set; }

        public JavaWrapper(T value)
        {
            Value = value;
        }
    }
}
