using TrackIt.Core.Configuration;

namespace TrackIt.Framework.Component
{
    public static class RampComponentConfiguration
    {
        private const string ComponentFrameworkSectionName = "ComponentFramework";

        /// <summary>
        /// The framework section: one parameter per creation strategy, named
        /// "&lt;strategy&gt;InstanceCreationStrategy", whose Class attribute is the strategy's type name.
        /// </summary>
        public static ConfigurationSection GetComponentFrameworkConfigurationSection()
        {
            using (Configuration configuration = ConfigurationFactory.GetInstance())
            {
                return configuration.GetSection(ComponentFrameworkSectionName);
            }
        }
    }
}
