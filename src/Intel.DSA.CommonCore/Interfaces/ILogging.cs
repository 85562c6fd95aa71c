/*
 * Declares the logging contract callers write through: an IsActive flag and TraceError,
 * TraceWarning and TraceInformation overloads. Each overload takes a message, an exception or
 * both, plus the Type doing the logging. The compiler fills callingMemberName with the calling
 * member's name unless the caller passes one.
 */
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface ILogging {
        bool IsActive { get; }

        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");

        /// <summary>
        /// Carries an extra data string alongside the message.
        /// </summary>
        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");
    }
}
