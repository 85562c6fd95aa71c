using System;

namespace Intel.DSA.Common.Models
{
    public class NoInternetException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="NoInternetException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public NoInternetException(string message, Exception inner) : base(message, inner) { }
    }
}
