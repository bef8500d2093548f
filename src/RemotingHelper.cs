/*
 * Derives the remoting endpoint settings (channel type, host, port, registration name) from the
 * deployment spec, applying defaults and checks, and builds URIs and the server channel from them.
 * Each property loads its value on first read and caches it, and host and port can be overridden
 * through setters. The channel type and the deployment spec are cached in static fields, so every
 * helper in the process shares them, while host, port, name and channel belong to each instance.
 * RemotingServerChannel reuses a channel already registered under the same name, or creates and
 * registers a new one.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using TrackIt.Core.Configuration;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    sealed class RemotingHelper
    {
        /// <summary>
        /// Used when the deployment spec gives no remoting name, and becomes the last segment of
        /// the URI.
        /// </summary>
        private const string DefaultRegistrationName = "TrackIt.Core.SystemHealthService";

        const string TCPChannelTypeValue = "tcp";
        const string HTTPChannelTypeValue = "http";
        /// <summary>
        /// A configured value that starts with neither "tcp" nor "http" is rejected when the server
        /// channel is built.
        /// </summary>
        const string DefaultChannelTypeValue = TCPChannelTypeValue;

        /// <summary>
        /// Cached on first use and never refreshed, so later configuration changes are not seen by
        /// any helper in the process.
        /// </summary>
        private static ComponentDeploymentSpec _deploymentSpec = null;

        static string DefaultRemotingHost = System.Environment.MachineName;
        
        /// <summary>
        /// Zero or a negative value means not loaded yet, so the getter reads the configuration on
        /// the next access.
        /// </summary>
        int _remotingPort = 0;
        string _remotingHost = null;
        string _remotingRegistrationName = null;
        static string _channelTypeValue = null;

        IChannel _remotingServerChannel = null;

        /// <summary>
        /// Throws instead of returning null, so callers can dereference the spec directly.
        /// </summary>
        private static ComponentDeploymentSpec DeploymentSpec
        {
            get
            {
                if (_deploymentSpec == null)
                {
                    _deploymentSpec = SystemHealth.ConfigurationManager.DeploymentSpec;
                    if (_deploymentSpec == null)
                    {
                        throw new SystemHealthException(ErrorCode.ComponentInitializationError, "Deployment Spec is null");
                    }
                }
                return _deploymentSpec;
            }
        }

        public int RemotingPort
        {
            get
            {
                // A value of zero or below set through the setter counts as unset and is reloaded
                // from configuration.
                if (_remotingPort <= 0)
                {
                    // The configured value is turned into text and parsed back, so any parse
                    // failure becomes an InvalidConfigurationValue error that includes the raw
                    // text.
                    string remotingPortValueString = DeploymentSpec.RemotingPort.ToString();

                    try
                    {
                        _remotingPort = Int32.Parse(remotingPortValueString);
                    }
                    catch (Exception ex)
                    {
                        throw new SystemHealthException(ex, ErrorCode.InvalidConfigurationValue, "Remoting Port = " + remotingPortValueString);
                    }

                    // A parsed value of zero or below is also rejected; for example, a configured
                    // -1 throws with "Remoting Port = -1".
                    if (_remotingPort <= 0)
                    {
                        throw new SystemHealthException(ErrorCode.InvalidConfigurationValue, "Remoting Port = " + _remotingPort);
                    }
                }
                return _remotingPort;
            }
            set
            {
                _remotingPort = value;
            }
        }

        public string RemotingHost
        {
            get
            {
                if (_remotingHost == null)
                {
                    _remotingHost = DeploymentSpec.RemotingHost;

                    // Check for a user-specified remoting host
                    if (ValueUtility.IsEmptyOrNullString(_remotingHost))
                    {
                        _remotingHost = DefaultRemotingHost;
                    }
                }
                return _remotingHost;
            }
            set
            {
                // Empty input resets the field to null, so the next get falls back to the
                // configured host or the machine name.
                if (ValueUtility.IsEmptyOrNullString(value))
                {
                    _remotingHost = null;
                }
                else
                {
                    _remotingHost = value;
                }
            }
        }

        public string RemotingRegistrationName
        {
            get
            {
                if (_remotingRegistrationName == null)
                {
                    _remotingRegistrationName = DeploymentSpec.RemotingName;

                    // Check for a user-specified remoting name
                    if (ValueUtility.IsEmptyOrNullString(_remotingRegistrationName))
                    {
                        _remotingRegistrationName = DefaultRegistrationName;
                    }
                }
                return _remotingRegistrationName;
            }
        }

        /// <summary>
        /// Static, so the first helper that reads it fixes the channel type for all others. A
        /// configured "TCP" becomes "tcp", and an empty value becomes "tcp".
        /// </summary>
        public static string ChannelTypeValue
        {
            get
            {
                if (_channelTypeValue == null)
                {
                    _channelTypeValue = DeploymentSpec.RemotingChannel;
                    if (ValueUtility.IsEmptyOrNullString(_channelTypeValue))
                    {
                        _channelTypeValue = DefaultChannelTypeValue;
                    }
                    else
                    {
                        _channelTypeValue = _channelTypeValue.ToLower();
                    }
                }
                return _channelTypeValue;
            }
        }

        public IChannel RemotingServerChannel
        {
            get
            {
                if (_remotingServerChannel == null)
                {
                    string channelName = null;
                    bool isTCPChannel = true;
                    string channelTypeName = ChannelTypeValue;

                    // A prefix match, so any value beginning with "tcp" selects TCP. With port
                    // 9000 the channel name is "TrackItServerTcpChannel-9000".
                    if (channelTypeName.StartsWith(TCPChannelTypeValue))
                    {
                        channelName = String.Format("TrackItServerTcpChannel-{0}", RemotingPort);
                    }
                    else if (channelTypeName.StartsWith(HTTPChannelTypeValue))
                    {
                        channelName = String.Format("TrackItServerHttpChannel-{0}", RemotingPort);
                        isTCPChannel = false;
                    }
                    else
                    {
                        throw new SystemHealthException(ErrorCode.InvalidConfigurationValue, channelTypeName);
                    }

                    // Looking up by name lets helpers in one process share a single channel for
                    // each type and port.
                    bool channelExists = false;
                    // See if channel already exists
                    foreach (IChannel ic in ChannelServices.RegisteredChannels)
                    {
                        if (ic.ChannelName == channelName)
                        {
                            _remotingServerChannel = ic;
                            channelExists = true;
                            break;
                        }
                    }

                    if (_remotingServerChannel == null)
                    {
                        IDictionary properties = new Hashtable();
                        properties["name"] = channelName;
                        properties["port"] = RemotingPort.ToString();

                        IDictionary formatterProperties = new Hashtable();
                        // The Low level limits which types the server formatter will deserialize
                        // from callers.
                        formatterProperties["typeFilterLevel"] = "Low";

                        if (isTCPChannel)
                        {
                            _remotingServerChannel = new TcpChannel(
                                                         properties,
                                                         null,
                                                         new BinaryServerFormatterSinkProvider(formatterProperties, null));
                        }
                        else if (channelTypeName.StartsWith(HTTPChannelTypeValue))
                        {
                            // Reached only for an "http" prefix, because any other value has
                            // already thrown above.
                            _remotingServerChannel = new System.Runtime.Remoting.Channels.Http.HttpChannel(
                                                         properties,
                                                         null,
                                                         new BinaryServerFormatterSinkProvider(formatterProperties, null));
                        }
                    }

                    // The errors-mode change and the registration happen only for a newly created
                    // channel; a channel found by name is already registered.
                    if (!channelExists)
                    {
                        // Enable customErrors on remoting service so that exceptions can be serialized.
                        if (System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode != System.Runtime.Remoting.CustomErrorsModes.Off)
                        {
                            System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = System.Runtime.Remoting.CustomErrorsModes.Off;
                        }

                        // Load the channel into remoting services.
                        ChannelServices.RegisterChannel(_remotingServerChannel, false);
                    }
                }
                return _remotingServerChannel;
            }
            set
            {
                // Setting null drops the cached channel, so the next get finds it by name or
                // creates a new one. The channel itself is not unregistered here.
                _remotingServerChannel = value;
            }
        }

        public string GetRemoteURI()
        {
            string uri = string.Format("{0}://{1}:{2}/{3}", ChannelTypeValue, RemotingHost, RemotingPort, RemotingRegistrationName);
            return uri;
        }
        public string GetLocalURI()
        {
            // Same format as GetRemoteURI, but always uses this machine's name and ignores any
            // configured or assigned host.
            string uri = string.Format("{0}://{1}:{2}/{3}", ChannelTypeValue, Environment.MachineName, RemotingPort, RemotingRegistrationName);
            return uri;
        }

        /// <summary>
        /// Only forgets the channel reference; the channel stays registered with ChannelServices.
        /// </summary>
        public void Dispose()
        {
            _remotingServerChannel = null;
        }
    }
}
