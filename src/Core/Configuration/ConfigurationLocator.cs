namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Names the configuration section that a component's settings are read from.
    /// </summary>
    public sealed class ConfigurationLocator
    {
        public string SectionName { get; internal set; }
    }
}
