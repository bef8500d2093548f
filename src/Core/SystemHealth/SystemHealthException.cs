/*
 * Exception of the SystemHealth component. It carries an ErrorCode and a message, may also wrap a
 * cause, or may wrap a cause alone. The protected constructor rebuilds it when it is deserialized.
 */
using System;
using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SystemHealth
{
    [Serializable]
    public class SystemHealthException : BaseException
    {
        public SystemHealthException(ErrorCode code, string message)
            : base(code, message)
        {
        }

        public SystemHealthException(Exception innerException, ErrorCode code, string message)
            : base(innerException, code, message)
        {
        }

        public SystemHealthException(Exception innerException)
            : base(innerException)
        {
        }

        protected SystemHealthException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
