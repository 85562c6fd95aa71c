using System;

namespace Intel.DSA.CommonCore.Models.Exceptions
{
    class RunningInstallersException : Exception
    {
        internal RunningInstallersException()
        {
        }

        internal RunningInstallersException(string message)
            : base(message)
        {
        }
    }

    class RunInstallException : Exception
    {
        internal RunInstallException(Exception innerException)
            : base(null, innerException)
        {
        }
    }

    class NewMutexTimeoutException : Exception
    {
        /// <summary>
        /// Public Constructor for the <see cref="NewMutexTimeoutException"/> class
        /// </summary>
        public NewMutexTimeoutException() { }

        /// <summary>
        /// Public Constructor for the <see cref="NewMutexTimeoutException"/> class
        /// </summary>
        /// <param name="message"></param>
        public NewMutexTimeoutException(string message) : base(message) { }

        /// <summary>
        /// Public Constructor for the <see cref="NewMutexTimeoutException"/> class with inner exceptions
        /// </summary>
        /// <param name="message">The exception message to supply</param>
        /// <param name="inner">Another / Inner exception</param>
        public NewMutexTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}
