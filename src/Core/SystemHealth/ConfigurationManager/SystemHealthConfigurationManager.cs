/*
 * Reads the SystemHealth deployment section and the HealthItems section once, at construction, and
 * exposes them as parsed objects. If either section is missing, the constructor throws the
 * BaseException raised by Configuration.GetSection.
 */
using TrackIt.Core.Configuration;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth.ConfigurationManager
{
    /// <summary>
    /// The SystemHealth component's configuration: its deployment spec (section "SystemHealth")
    /// and its health items.
    /// </summary>
    public sealed class SystemHealthConfigurationManager
    {
        private const string DeploymentSectionName = "SystemHealth";

        internal SystemHealthConfigurationManager()
        {
            // Disposing the Configuration does not affect later use: the parsed values live in
            // these properties, and the document itself stays cached statically.
            using (TrackIt.Core.Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
            {
                DeploymentSpec = new ComponentDeploymentSpec(configuration.GetSection(DeploymentSectionName));
                HealthItemManagerConfiguration = new HealthItemManagerConfiguration(configuration.GetSection(HealthItemManagerConfiguration.RootConfigurationSection));
            }
        }

        public ComponentDeploymentSpec DeploymentSpec { get; private set; }

        public HealthItemManagerConfiguration HealthItemManagerConfiguration { get; private set; }
    }
}
