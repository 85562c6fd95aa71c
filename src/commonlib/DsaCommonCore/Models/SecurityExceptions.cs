using System;

namespace Intel.DSA.CommonCore.Models.Exceptions
{
    public class FileNotSafeException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="FileNotSafeException"/> class
        /// </summary>
        public FileNotSafeException() { }

        /// <summary>
        /// Public Constructor for the <see cref="FileNotSafeException"/> class
        /// </summary>
        /// <param name="message"></param>
        public FileNotSafeException(string message) : base(message) { }

        /// <summary>
        /// Public Constructor for the <see cref="FileNotSafeException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public FileNotSafeException(string message, Exception inner) : base(message, inner) { }
    }

    public class DirectoryNotSafeException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="DirectoryNotSafeException"/> class
        /// </summary>
        public DirectoryNotSafeException() { }

        /// <summary>
        /// Public Constructor for the <see cref="DirectoryNotSafeException"/> class
        /// </summary>
        /// <param name="message"></param>
        public DirectoryNotSafeException(string message) : base(message) { }

        /// <summary>
        /// Public Constructor for the <see cref="DirectoryNotSafeException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public DirectoryNotSafeException(string message, Exception inner) : base(message, inner) { }
    }
}
