/*
 * Reads all of a component's deployment parameters from its configuration section at construction.
 * These are the implementation and interceptor class names, the creation strategy, the remoting
 * host, port, name and channel, and the instance type.
 */
using System;
using TrackIt.Core.Configuration;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// How a component is deployed, read from its section of the configuration file.
    /// </summary>
    public sealed class ComponentDeploymentSpec
    {
        public ComponentDeploymentSpec(ConfigurationSection section)
        {
            ImplementationClass = section.GetParameterValue("ImplementationClass");
            // Enum.Parse is case-sensitive, so the value must match a member name exactly, such as
            // AlwaysCreate; any other text throws ArgumentException.
            InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(typeof(InstanceCreationStrategyType), section.GetParameterValue("InstanceCreationStrategy"));
            InterceptorClass = section.GetParameterValue("InterceptorClass");
            RemotingHost = section.GetParameterValue("RemotingHost");
            // The port must be an integer in text form. A non-numeric value throws
            // FormatException, and a value beyond the Int32 range throws OverflowException.
            RemotingPort = Int32.Parse(section.GetParameterValue("RemotingPort"));
            RemotingName = section.GetParameterValue("RemotingName");
            RemotingChannel = section.GetParameterValue("RemotingChannel");
            InstanceType = (ComponentInstanceType)Enum.Parse(typeof(ComponentInstanceType), section.GetParameterValue("InstanceType"));
        }

        public string ImplementationClass { get; private set; }
        public InstanceCreationStrategyType InstanceCreationStrategy { get; private set; }
        public string InterceptorClass { get; private set; }
        public string RemotingHost { get; private set; }
        public int RemotingPort { get; private set; }
        public string RemotingName { get; private set; }
        public string RemotingChannel { get; private set; }

        /// <summary>
        /// Which instance a component's factory hands a caller: Local or Remote.
        /// </summary>
        public ComponentInstanceType InstanceType { get; private set; }
    }
}
