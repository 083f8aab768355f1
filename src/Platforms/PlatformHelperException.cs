/*
 * An Exception subtype that carries nothing but its message.
 */
using System;

namespace Platforms {

    public class PlatformHelperException : Exception {

        public PlatformHelperException(string message) : base(message) { }
    }
}
