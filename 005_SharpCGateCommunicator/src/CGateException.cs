/*
 * Exception types for the library: CGateException is the common base with the standard
 * constructors, and two subclasses mark an unrecoverable connection failure, tagged with its error
 * type, and a command timeout.
 */
using System;
using System.Runtime.Serialization;

namespace SharpCGateCommunicator
{
    public class CGateException : Exception
    {
        public CGateException()
        {

        }

        public CGateException(string message)
            : base(message)
        {

        }

        public CGateException(string message, System.Exception innerException)
            : base(message, innerException)
        {

        }

        protected CGateException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {

        }
    }

    /// <summary>
    /// Thrown by CGateCommand.init when the connection is still down after a connect attempt;
    /// catching CGateException also catches it.
    /// </summary>
    public class CGateUnrecoverableConnectionException : CGateException
    {
        public UnrecoverableConnectionErrorType UnrecoverableConnectionErrType { get; set; }
        public CGateUnrecoverableConnectionException(UnrecoverableConnectionErrorType type, string message)
            : base(message)
        {
            this.UnrecoverableConnectionErrType = type;
        }
        public CGateUnrecoverableConnectionException(UnrecoverableConnectionErrorType type)
        {
            this.UnrecoverableConnectionErrType = type;
        }
    }

    public class CGateCommandTimeoutException : CGateException
    {
        public CGateCommandTimeoutException()
        {
        }
    }

}
