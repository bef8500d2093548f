/*
 * Runs system health checking as a monitor service under its own login. Before the service starts,
 * it loads the health item managers for its credentials and sets the system health configuration
 * section. On each cycle it opens a SystemHealth instance and calls MonitorSystemHealth, and it
 * gives the base class a one-minute minimum sleep between cycles.
 */
using System;
using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.ServiceManagement;
using TrackIt.Core.Security;
using TrackIt.Core.SystemHealth.ConfigurationManager;


namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
  public class SystemHealthMonitor : MonitorServiceSessionBase
  {
    public override string ServiceName
    {
      get
      {
        return ServicesNames.SystemHealthMonitor;
      }
    }


    protected override string MonitorLoginName
    {
      get
      {
        return LoginName;
      }
    }


    protected override string MonitorLoginPassword
    {
      get
      {
        return LoginPassword;
      }
    }


    protected override TimeSpan MinimumMonitorCycleSleepInterval
    {
      get
      {
        return TimeSpan.FromMinutes(1);
      }
    }


    protected override void PreStartNotification()
    {
      // The base preparation runs first, so the credentials it may set up are available to the
      // factory calls below.
      base.PreStartNotification();

      HealthItemManagerFactory.GetAll(Credentials);

      using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
      {
        configuration.SetSection(ConfigurationLocatorFactory.GetSystemHealthConfigurationLocator(),
                                 HealthItemManagerConfiguration.RootConfigurationSection);
      }
    }

    
    public override void ExecuteMonitorCycleCore()
    {
      // A new SystemHealth instance is created and disposed on every cycle, so no instance is kept
      // between cycles.
      using (SystemHealth systemHealth = SystemHealthFactory.GetInstance(Credentials))
      {
        systemHealth.MonitorSystemHealth();
      }
    }


    /// <summary>
    /// These fixed values are returned through MonitorLoginName and MonitorLoginPassword for the
    /// base class to log in with.
    /// </summary>
    private static readonly string LoginName = "SystemHealthMonitor";

    private static readonly string LoginPassword = "<monitor-login-password>";
  }
}
