/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception constructors.
 */
using System;

namespace Paprika.Shared.Importers {
    public class RecipeLimitException : Exception {
        public RecipeLimitException() { }
        public RecipeLimitException(string message) : base(message) { }
        public RecipeLimitException(string message, Exception inner) : base(message, inner) { }
    }
}
