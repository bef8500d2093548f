using System;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// What sign-in issues for a login or component name; passed with every call of a component.
    /// </summary>
    [Serializable]
    public sealed class SecurityCredentials
    {
        private readonly string _loginName;

        public SecurityCredentials(string loginName)
        {
            _loginName = loginName;
        }

        public string LoginName
        {
            get { return _loginName; }
        }
    }
}
