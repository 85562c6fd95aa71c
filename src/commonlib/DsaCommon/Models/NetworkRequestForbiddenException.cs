using System;

namespace Intel.DSA.Common.Models
{
    /// <summary>
    /// Exception class which is used to indicate failures due to HTTP 403 response on installtion package check
    /// </summary>
    public class NetworkRequestForbiddenException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="NetworkRequestForbiddenException"/> class
        /// </summary>
        public NetworkRequestForbiddenException() { }

        /// <summary>
        /// Public Constructor for the <see cref="NetworkRequestForbiddenException"/> class
        /// </summary>
        /// <param name="message"></param>
        public NetworkRequestForbiddenException(string message) : base(message) { }

        /// <summary>
        /// Public Constructor for the <see cref="NetworkRequestForbiddenException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public NetworkRequestForbiddenException(string message, Exception inner) : base(message, inner) { }
    }
}
