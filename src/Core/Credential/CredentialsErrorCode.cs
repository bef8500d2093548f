/*
 * Error code used when no credentials are set for the current thread.
 */
namespace TrackIt.Core.Credential
{
    public enum CredentialsErrorCode
    {
        NoCredentialsInContext
    }
}
