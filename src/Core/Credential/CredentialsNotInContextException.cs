/*
 * Raised with a fixed message when the current thread has no credentials. The protected
 * constructor lets a serialized exception be rebuilt, as when it crosses a remoting boundary.
 */
using System;
using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
    [Serializable]
    public class CredentialsNotInContextException : BaseException
    {
        public CredentialsNotInContextException(CredentialsErrorCode code)
            : base(code, "No credentials are set for the current thread")
        {
        }

        protected CredentialsNotInContextException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
