// Sign-in stand-in. The product's sign-in service is not part of this component and cannot be had
// here; this plain stand-in issues credentials for the name it is given and checks nothing.
using System;
using TrackIt.Core.Credential;

namespace TrackIt.Core.Security
{
    public sealed class Security : IDisposable
    {
        public SecurityCredentials Authenticate(ComponentName componentName)
        {
            return new SecurityCredentials(componentName.Name);
        }

        public SecurityCredentials Login(string loginName, string password)
        {
            return new SecurityCredentials(loginName);
        }

        public void Dispose()
        {
        }
    }
}
