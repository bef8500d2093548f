/*
 * Hosts the SystemHealth remoting service in this process. Start reads the endpoint settings,
 * enables SystemHealthRemoteProxy, registers it as a SingleCall well-known type, opens the server
 * channel and lets the implementation register. In server mode it then blocks the calling thread
 * until Stop aborts it. Stop releases the implementation, disables the proxy so new remote calls
 * fail with a socket error, and ends the blocked thread. Any startup failure other than a thread
 * abort ends the process.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using System.Threading;
using TrackIt.Core.Security;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    public sealed class SystemHealthServer : IRemoteServer
    {

        /// <summary>
        /// The thread that called Start; Stop aborts it to release a thread blocked in server mode.
        /// </summary>
        Thread _runningThread;
        IChannel _remotingChannel;
        private bool _enableServerMode;
        private bool _isRunning;

        private RemotingHelper _remotingHelper;
        private RemotingHelper RemotingHelper
        {
            get
            {
                if (_remotingHelper == null)
                {
                    _remotingHelper = new RemotingHelper();
                }
                return _remotingHelper;
            }
        }

        /// <summary>
        /// Passes the data to a factory instance's OnReinit and then disposes that instance.
        /// </summary>
        public void Reinitialize(object initData)
        {
            using (SystemHealth instance = SystemHealthFactory.GetInstance())
            {
                instance.OnReinit(initData);
            }
        }

        public bool EnableServerMode
        {
            get
            {
                return _enableServerMode;
            }
            set
            {
                _enableServerMode = value;
            }
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            private set
            {
                _isRunning = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return "SystemHealth";
            }
        }
        public InstanceInformation GetInstanceInformation()
        {
            return SystemHealthFactory.GetInstanceInformation();
        }
        public string ImplementationAssemblyName
        {
            get
            {
                return "TrackIt.Core.SystemHealth.SystemHealthImpl.dll";
            }
        }

        public void Start()
        {
            int port = 0;
            string registrationName = "N/A";
            string remotingUri = "N/A";

            // Captured before anything can fail, so Stop can still abort it.
            _runningThread = Thread.CurrentThread;

            try
            {
                remotingUri = this.RemotingHelper.GetRemoteURI();
                registrationName = this.RemotingHelper.RemotingRegistrationName;
                port = RemotingHelper.RemotingPort;
                if (port <= 0)
                {
                    throw new SystemHealthException(ErrorCode.InvalidConfigurationValue, "Port Number = " + port);
                }

                string message = String.Format("*** Starting SystemHealth Service with URI = {0}", remotingUri);
                ConfigurationLog.Info(message);

                // Getting the configuration service here logs which endpoint it is reached at; if
                // it cannot be obtained, startup fails and the process exits.
                using (TrackIt.Core.Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
                {
                    string configurationUri = configuration.GetInstanceInformation().Uri;
                    Log.InfoForce(SystemHealth.ServiceLoggingCategory, String.Format("{0} accessing Configuration Service at {1}", message, configurationUri));
                }
                
                // Enable interceptor
                SystemHealthRemoteProxy.IsEnabled = true;
                // IsEnabled must already be true when calls arrive, because each SingleCall
                // activation runs the proxy constructor's check.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(SystemHealthRemoteProxy),
                                                                  registrationName,
                                                                  WellKnownObjectMode.SingleCall);

                // Reading the property creates and registers the channel for the configured port,
                // or reuses one already registered under the same name.
                _remotingChannel = RemotingHelper.RemotingServerChannel;

                using (SystemHealth instance = SystemHealthFactory.GetInstance())
                {
                    instance.OnRegister();
                }

                message = "*** Successfully started SystemHealth Service";
                ConfigurationLog.Info(message);

                IsRunning = true;

                if (EnableServerMode)
                {
                    // Joining the current thread never returns by itself, so Start blocks here
                    // until the thread is aborted, as Stop does.
                    _runningThread.Join();
                }

            }
            catch (ThreadAbortException)
            {
                // Reached when Stop aborts the blocked thread; the state is cleared and the exit
                // is logged.
                IsRunning = false;
                _runningThread = null;
                RemotingHelper.RemotingServerChannel = null;

                ConfigurationLog.Info("*** WARNING! Exiting SystemHealth server loop!");
            }
            catch (Exception ex)
            {
                IsRunning = false;
                RemotingHelper.RemotingServerChannel = null;

                string message = String.Format("Could not start SystemHealth Service with URI = {0}", remotingUri);
                ConfigurationLog.Error(ex, message);

                // Any other startup failure is logged and ends the process with exit code -1.
                Environment.Exit(-1);
            }
        }

        public void Stop()
        {
            // Cleared first, so callers see the service as stopped even if the release below
            // fails.
            IsRunning = false;

            try
            {
                using (SystemHealth instance = SystemHealthFactory.GetInstance())
                {
                    instance.OnRelease();
                }

                // Skipped if OnRelease throws, because the catch below swallows the error.
                SystemHealthRemoteProxy.IsEnabled = false;
            }
            catch
            {
                // Suppress all errors just before exiting
            }

            string message = "*** Stopped SystemHealth Service.";
            ConfigurationLog.Info(message);
            Log.InfoForce(SystemHealth.ServiceLoggingCategory, message);

            RemotingHelper.RemotingServerChannel = null;
            if (_runningThread != null && _runningThread.IsAlive)
            {
                // Aborting the thread that is blocked in Start raises ThreadAbortException there,
                // which Start's handler logs.
                _runningThread.Abort();
                _runningThread = null;
            }
        }

    }
}
