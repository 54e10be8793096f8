/*
 * Generic helpers that list every value of an enum type and parse a string into an enum, throwing
 * ArgumentException when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paprika.Shared.Utils
{
    public static class Enums
    {
        public static IEnumerable<T> All<T>()
        {
            return Enum.GetValues(typeof (T)).Cast<T>();
        }

        public static T Parse<T>(string value) where T : struct
        {
            T t;
            if (!Enum.TryParse(value, out t))
            {
                throw new ArgumentException($"Faild to parse enum value: {value}.");
            }

            return t;
        }
    }
}
