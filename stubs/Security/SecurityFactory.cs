// Sign-in stand-in (see Security.cs): hands out the stand-in Security.
namespace TrackIt.Core.Security
{
    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }
}
