using System;
using System.Threading;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// A monitor service: signs in under its own login, then runs a monitor cycle, sleeps and
    /// repeats until stopped. The sleep interval is the MonitorCycleSleepInterval parameter of the
    /// configuration section named after the service, raised to the service's minimum.
    /// </summary>
    public abstract class MonitorServiceSessionBase
    {
        private const string SleepIntervalParameterName = "MonitorCycleSleepInterval";

        private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);
        private SecurityCredentials _credentials;

        public abstract string ServiceName { get; }

        protected abstract string MonitorLoginName { get; }

        protected abstract string MonitorLoginPassword { get; }

        protected abstract TimeSpan MinimumMonitorCycleSleepInterval { get; }

        protected SecurityCredentials Credentials
        {
            get { return _credentials; }
        }

        public abstract void ExecuteMonitorCycleCore();

        protected virtual void PreStartNotification()
        {
        }

        /// <summary>
        /// Runs on the calling thread until Stop is called. A cycle that throws is logged and the
        /// next one runs.
        /// </summary>
        public void Start()
        {
            using (TrackIt.Core.Security.Security security = SecurityFactory.GetInstance())
            {
                _credentials = security.Login(this.MonitorLoginName, this.MonitorLoginPassword);
            }
            this.PreStartNotification();
            TimeSpan sleepInterval = this.GetSleepInterval();
            Log.InfoForce(this.ServiceName, "Started; a monitor cycle runs every " + sleepInterval);
            do
            {
                try
                {
                    this.ExecuteMonitorCycleCore();
                    Log.InfoForce(this.ServiceName, "Monitor cycle completed");
                }
                catch (Exception ex)
                {
                    Log.Warn(this.ServiceName, "Monitor cycle failed: " + ex.Message);
                }
            }
            while (!_stopRequested.WaitOne(sleepInterval));
            Log.InfoForce(this.ServiceName, "Stopped");
        }

        /// <summary>
        /// Ends the wait between cycles at once; a cycle that runs is finished first.
        /// </summary>
        public void Stop()
        {
            _stopRequested.Set();
        }

        private TimeSpan GetSleepInterval()
        {
            using (TrackIt.Core.Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
            {
                TimeSpan configured = TimeSpan.Parse(configuration.GetSection(this.ServiceName).GetParameterValue(SleepIntervalParameterName));
                return (configured < this.MinimumMonitorCycleSleepInterval) ? this.MinimumMonitorCycleSleepInterval : configured;
            }
        }
    }
}
