/*
 * Error codes for BaseException, whose member name is prefixed to the exception message.
 */
namespace TrackIt.Framework.ErrorHandling
{
    public enum ErrorCode
    {
        InvalidConfigurationValue,
        ComponentInitializationError
    }
}
