/*
 * Returns a new Configuration on each call; all of them share one cached document.
 */
namespace TrackIt.Core.Configuration
{
    public static class ConfigurationFactory
    {
        public static Configuration GetInstance()
        {
            return new Configuration();
        }
    }
}
