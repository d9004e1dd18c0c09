/*
 * Errors that the wrapper reports by name, each a subclass whose code comes from its type name.
 * Some also carry a message, and DevCode defaults to -1.
 */
using System;

namespace CCCWrap
{
    /// <summary>
    /// An error that the progress file reports by its code: the class name less "Exception".
    /// </summary>
    abstract class ErrorException : Exception
    {
        public int DevCode = -1;

        protected ErrorException() { }

        protected ErrorException(string message) : base(message) { }

        public string Code()
        {
            // Uses the runtime type, so a thrown NoDeviceException gives NoDevice, not Error;
            // every subclass's name therefore ends in Exception.
            string name = GetType().Name;
            return name.Substring(0, name.Length - "Exception".Length);
        }
    }

    class NoCommandException : ErrorException { }

    class InvalidCommandException : ErrorException
    {
        public InvalidCommandException() { }
        public InvalidCommandException(string message) : base(message) { }
    }

    class NoDLLException : ErrorException { }

    class NoDeviceException : ErrorException { }

    class CommFailureException : ErrorException
    {
        public CommFailureException() { }
        public CommFailureException(string message) : base(message) { }
    }

    class DeviceReportException : ErrorException { }

    class InvalidDataException : ErrorException
    {
        public InvalidDataException(string message) : base(message) { }
    }

    class CanceledException : ErrorException { }

    class UnknownErrorException : ErrorException { }
}
