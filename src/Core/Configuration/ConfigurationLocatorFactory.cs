/*
 * Returns the same process-wide ConfigurationLocator on every call, so a section set on it by one
 * caller is seen by every other caller.
 */
namespace TrackIt.Core.Configuration
{
    public static class ConfigurationLocatorFactory
    {
        private static readonly ConfigurationLocator SystemHealthConfigurationLocator = new ConfigurationLocator();

        public static ConfigurationLocator GetSystemHealthConfigurationLocator()
        {
            return SystemHealthConfigurationLocator;
        }
    }
}
