/*
 * Immutable, serializable description of a component instance. Because it is serializable, it is
 * passed by value when returned across a remoting boundary. It covers identity, component name and
 * type, endpoint details, and the implementing class with its assembly version. Every value is a
 * string, including the port.
 */
using System;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Describes a running component instance: where it is reached and what implements it.
    /// </summary>
    [Serializable]
    public sealed class InstanceInformation
    {
        private readonly string _instanceId;
        private readonly string _componentName;
        private readonly string _componentType;
        private readonly string _uri;
        private readonly string _host;
        private readonly string _port;
        private readonly string _registrationName;
        private readonly string _implementationClassName;
        private readonly string _instanceType;
        private readonly string _implementationAssemblyVersion;

        /// <summary>
        /// All ten parameters are strings, so arguments given in the wrong order still compile and
        /// go unnoticed. For example, Configuration.GetInstanceInformation passes its file path as
        /// uri and "N/A" for the instance id, port and registration name.
        /// </summary>
        public InstanceInformation(string instanceId, string componentName, string componentType, string uri, string host, string port,
                                   string registrationName, string implementationClassName, string instanceType, string implementationAssemblyVersion)
        {
            _instanceId = instanceId;
            _componentName = componentName;
            _componentType = componentType;
            _uri = uri;
            _host = host;
            _port = port;
            _registrationName = registrationName;
            _implementationClassName = implementationClassName;
            _instanceType = instanceType;
            _implementationAssemblyVersion = implementationAssemblyVersion;
        }

        public string InstanceId { get { return _instanceId; } }
        public string ComponentName { get { return _componentName; } }
        public string ComponentType { get { return _componentType; } }
        public string Uri { get { return _uri; } }
        public string Host { get { return _host; } }
        public string Port { get { return _port; } }
        public string RegistrationName { get { return _registrationName; } }
        public string ImplementationClassName { get { return _implementationClassName; } }
        public string InstanceType { get { return _instanceType; } }
        public string ImplementationAssemblyVersion { get { return _implementationAssemblyVersion; } }
    }
}
