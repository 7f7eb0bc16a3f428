/*
 * Exception type that carries only a message, passed unchanged to the base Exception.
 */
using System;

namespace quaveTix.Helper {
    public class PXException : Exception {
        public PXException(string message) : base(message) {
            
        }
    }
}
