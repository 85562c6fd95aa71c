/*
 * Declares two exception types for registry access failures, one for an unsupported value kind and
 * one for a subkey that could not be opened, each with message and inner-exception constructor
 * overloads.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Exceptions
{
    class UnsupportedRegistryValueKindException : Exception
    {
        internal UnsupportedRegistryValueKindException()
        {
        }

        internal UnsupportedRegistryValueKindException(string message)
            : base(message)
        {
        }

        internal UnsupportedRegistryValueKindException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    class OpenSubKeyFailedException : Exception
    {
        internal OpenSubKeyFailedException()
        {
        }

        internal OpenSubKeyFailedException(string message)
            : base(message)
        {
        }

        internal OpenSubKeyFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
