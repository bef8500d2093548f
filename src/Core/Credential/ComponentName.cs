namespace TrackIt.Core.Credential
{
    /// <summary>
    /// The name and password a component signs in with.
    /// </summary>
    public sealed class ComponentName
    {
        private readonly string _name;
        private readonly string _password;

        public ComponentName(string name, string password)
        {
            _name = name;
            _password = password;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Password
        {
            get { return _password; }
        }
    }
}
