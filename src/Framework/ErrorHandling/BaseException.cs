/*
 * Gives the product's exceptions an error code that prefixes the message and is written into and
 * read back from serialization data, so the code survives rebuilding the exception elsewhere.
 */
using System;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Base of the product's exceptions; carries its error code and is serializable, so that it
    /// crosses the remoting boundary.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        private readonly Enum _code;

        public BaseException(Enum code, string message)
            : this(null, code, message)
        {
        }

        public BaseException(Exception innerException, Enum code, string message)
            : base(code + ": " + message, innerException)
        {
            _code = code;
        }

        /// <summary>
        /// Leaves Code null and reuses the inner message; innerException must not be null, since
        /// its Message is read before the base constructor runs.
        /// </summary>
        public BaseException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        protected BaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the same "Code" key that GetObjectData writes; the two must stay in step.
            _code = (Enum)info.GetValue("Code", typeof(Enum));
        }

        public Enum Code
        {
            get { return _code; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", _code, typeof(Enum));
        }
    }
}
