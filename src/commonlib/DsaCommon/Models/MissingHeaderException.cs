using System;

namespace Intel.DSA.Common.Models
{
    public class MissingHeaderException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="MissingHeaderException"/> class
        /// </summary>
        public MissingHeaderException() { }

        /// <summary>
        /// Public Constructor for the <see cref="MissingHeaderException"/> class
        /// </summary>
        /// <param name="message"></param>
        public MissingHeaderException(string message) : base(message) { }

        /// <summary>
        /// Public Constructor for the <see cref="MissingHeaderException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public MissingHeaderException(string message, Exception inner) : base(message, inner) { }
    }
}
