/*
 * Reports whether the SQL Server database can be recovered, judged by how long ago its backups
 * ran. EvaluateStatusCore reads the product deployment values from configuration and queries the
 * database's recovery info through SystemDeployment. It then compares the backup ages with a
 * maximum interval, which defaults to one day, and returns a healthy or unhealthy status. Both
 * statuses carry the same localized details. IsSupported limits the item to deployments whose
 * database type is SqlServer.
 */
using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Deployment;
using TrackIt.Deployment.Common;
using TrackIt.Deployment.Database.Execution;
using TrackIt.Core.BOM;
using System;
using Microsoft.SqlServer.Management.Smo;

using TrackIt.Utility.Common;


namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
  public class DatabaseRecoverabilityHealthItemManager : HealthItemManager
  {
    public DatabaseRecoverabilityHealthItemManager(HealthItemDescriptor descriptor)
      : base(descriptor)
    {
    }


    protected override int? NameUIFieldId
    { 
        get 
        { 
            return DatabaseRecoverabilityHealthItemNameMetadataId;
        } 
    }

    
    protected override HealthStatus EvaluateStatusCore(DBSession dbSession)
    {
        ValueUtility.AssertNotNullObject("dbSession", dbSession);

        HealthStatus healthStatus = null;

        DeploymentValues deploymentValues = null;

        // The configuration object is disposed as soon as the deployment values have been copied
        // out, so it is not held open during the database query.
        using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
        {
            deploymentValues = configuration.GetProductDeploymentValues();
        }

        SystemDeployment systemDeployment = new SystemDeployment();

        SqlDatabaseRecoveryInfoQuery query = new SqlDatabaseRecoveryInfoQuery();

        SqlDatabaseRecoveryInfo sqlDatabaseRecoveryInfo = systemDeployment.QueryMetadata<SqlDatabaseRecoveryInfo>(deploymentValues, query);

        // The limit is looked up by MaximumBackupIntervalKey among the item's properties, and
        // MaximumBackupIntervalDefault (one day) is passed in as the fallback.
        TimeSpan maximumBackupInterval = GetProperty(MaximumBackupIntervalKey, MaximumBackupIntervalDefault);

        bool isHealthy;
        // In the Simple recovery model SQL Server keeps no transaction log backups, so only the
        // age of the last full backup is checked; every other model must also have a recent log
        // backup.
        if (sqlDatabaseRecoveryInfo.RecoveryModel == RecoveryModel.Simple)
        {
          // Example: with the one-day limit, a backup taken 30 hours ago gives 30h > 24h and the
          // item is unhealthy; one taken 20 hours ago passes.
          isHealthy = sqlDatabaseRecoveryInfo.TimeSinceLastBackup <= maximumBackupInterval;
        }
        else
        {
          isHealthy = sqlDatabaseRecoveryInfo.TimeSinceLastBackup <= maximumBackupInterval &&
                      sqlDatabaseRecoveryInfo.TimeSinceLastTransactionLogBackup <= maximumBackupInterval;
        }

        // The details are built before the branch so that healthy and unhealthy statuses report
        // the same values.
        LocalizedString statusDetails = BuildStatusDetails(sqlDatabaseRecoveryInfo);

        if (isHealthy)
        {
            healthStatus = BuildHealthyStatus(statusDetails);
        }
        else
        {
            healthStatus = BuildUnhealthyStatus(statusDetails);
        }

        return healthStatus;
    }


    protected override LocalizedStringWithNoSubstitutions GetHealthyStatusDescription()
    {
        return new LocalizedStringWithNoSubstitutions(HealthyStatusDescriptionMetadataId);
    }


    protected override LocalizedStringWithNoSubstitutions GetUnhealthyStatusDescription()
    {
        return new LocalizedStringWithNoSubstitutions(UnhealthyStatusDescriptionMetadataId);
    }


    protected override bool IsSupported()
    {
        bool isSupported = false;

        using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
        {
          DeploymentValues deploymentValues = configuration.GetProductDeploymentValues();
          isSupported = deploymentValues.DatabaseType == TargetDBMS.SqlServer;
        }

        return isSupported;
    }


    private LocalizedString BuildStatusDetails(SqlDatabaseRecoveryInfo sqlDatabaseRecoveryInfo)
    {
        // A TimeSpan.MaxValue age is shown as "-" instead of being formatted. Such an age exceeds
        // any limit below MaxValue, so it also makes the item unhealthy.
        string timeSinceLastBackup = sqlDatabaseRecoveryInfo.TimeSinceLastBackup == TimeSpan.MaxValue ? 
          "-" : DateUtility.FormatTimeSpan(sqlDatabaseRecoveryInfo.TimeSinceLastBackup);
        string timeSinceLastTransactionLogBackup = sqlDatabaseRecoveryInfo.TimeSinceLastTransactionLogBackup == TimeSpan.MaxValue ? 
          "-" : DateUtility.FormatTimeSpan(sqlDatabaseRecoveryInfo.TimeSinceLastTransactionLogBackup);

        // The order of the substitution values matters, because each fills a position in the
        // localized text: backup age, log backup age, recovery model, item name, then properties.
        LocalizedString result = new LocalizedString(StatusDetailsMetadataId, 
                                                     new string[]{timeSinceLastBackup,
                                                                  timeSinceLastTransactionLogBackup,
                                                                  sqlDatabaseRecoveryInfo.RecoveryModel.ToString(),
                                                                  Name,
                                                                  Properties.ToString()});

        return result;
    }


    private const int DatabaseRecoverabilityHealthItemNameMetadataId = 7315;

    private const int HealthyStatusDescriptionMetadataId = 7316;

    private const int UnhealthyStatusDescriptionMetadataId = 7317;

    private const int StatusDetailsMetadataId = 7318;
    
    private const string MaximumBackupIntervalKey = "MaximumBackupInterval";

    /// <summary>
    /// This is a readonly field rather than a const, because a TimeSpan cannot be a compile-time
    /// constant.
    /// </summary>
    readonly TimeSpan MaximumBackupIntervalDefault = TimeSpan.FromDays(1);
  }
}
