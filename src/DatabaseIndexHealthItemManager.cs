/*
 * Decides whether SQL Server index maintenance is healthy for a configured set of tables.
 * EvaluateStatusCore reads the product deployment values and queries index fragmentation for the
 * configured tables. It also queries the database's automatic statistics settings. The result is
 * unhealthy if any sufficiently large index is too fragmented or either statistics option is off.
 * Table names and both thresholds come from the item's properties, falling back to the defaults
 * below. The same query results also feed a localized details text, built before either status so
 * both outcomes carry the full listing.
 */
using System.Collections.Generic;

using TrackIt.Deployment.Database.Execution;

using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Deployment;
using TrackIt.Deployment.Common;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.SystemLog;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    ///<summary>
    /// Performs a DB specific health check to determine the health status. It will evaluate percentage of SQL fragmentation and statistics settings.
    ///</summary>
    public class DatabaseIndexHealthItemManager : HealthItemManager
    {
        /// <summary>
        /// Metadata ids of the localized texts: the item name, the two status descriptions and the
        /// details template whose placeholders BuildStatusDetails fills.
        /// </summary>
        private const int DatabaseIndexHealthItemNameMetadataId = 7311;
        private const int HealthyStatusDescriptionMetadataId = 7312;
        private const int UnhealthyStatusDescriptionMetadataId = 7313;
        private const int StatusDetailsMetadataId = 7314;

        /// <summary>
        /// Comma-separated table list used when the TableNames property is absent; GetTableNames
        /// splits it on commas only.
        /// </summary>
        private const string DefaultTableNames = "DBChangelog,Tasks,Workstat,TaskNote";
        private const string TableNamesKey = "TableNames";

        /// <summary>
        /// An index counts against health only when its fragmentation exceeds 30 and its page count
        /// exceeds 1000, unless the properties override these values.
        /// </summary>
        private const int DefaultFragmentationThreshold = 30;
        private const int DefaultPageCountThreshold = 1000;
        private const string FragmentationThresholdKey = "FragmentationThreshold";
        private const string PageCountThresholdKey = "PageCountThreshold";

        public DatabaseIndexHealthItemManager(HealthItemDescriptor descriptor)
            : base(descriptor)
        {
        }

        protected override int? NameUIFieldId
        {
            get
            {
                return DatabaseIndexHealthItemNameMetadataId;
            }
        }

        /// <summary>
        /// Healthy means no index fails IsFragmentationUnhealthy and both automatic create and
        /// automatic update of statistics are enabled; any one of the three failing gives the
        /// unhealthy status.
        /// </summary>
        protected override HealthStatus EvaluateStatusCore(DBSession dbSession)
        {
            ValueUtility.AssertNotNullObject("dbSession", dbSession);
            HealthStatus healthStatus = null;

            DeploymentValues targetDBInfo = null;
            // The configuration object is disposed right after the deployment values are read;
            // targetDBInfo is then used for both metadata queries.
            using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
                targetDBInfo = configuration.GetProductDeploymentValues();

            string[] tableNames = this.GetTableNames();
            SqlIndexFragmentationInfoQuery query = new SqlIndexFragmentationInfoQuery(tableNames);
            SystemDeployment systemDeployment = new SystemDeployment();
            // One row per index of the listed tables; the same collection is read twice, once for
            // the verdict and once for the details text.
            ICollection<SqlIndexFragmentationInfo> sqlIndexFragmentationInfos = systemDeployment.QueryMetadata<ICollection<SqlIndexFragmentationInfo>>(targetDBInfo, query);
            bool unhealthyFragmentationExists = this.IsFragmentationUnhealthy(sqlIndexFragmentationInfos);
            SqlStatisticsInfo sqlStatisticsInfo = systemDeployment.QueryMetadata<SqlStatisticsInfo>(targetDBInfo, new SqlStatisticsInfoQuery());
            bool isHealthy = !unhealthyFragmentationExists
                             && sqlStatisticsInfo.AutoCreateStatisticsEnabled
                             && sqlStatisticsInfo.AutoUpdateStatisticsEnabled;
            // Details are built before the branch so the index listing and statistics flags appear
            // whether or not the item is healthy.
            LocalizedString statusDetails = this.BuildStatusDetails(sqlStatisticsInfo, sqlIndexFragmentationInfos);
            if (isHealthy)
                healthStatus = this.BuildHealthyStatus(statusDetails);
            else
                healthStatus = this.BuildUnhealthyStatus(statusDetails);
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
            // Only supported if using SQL Server.
            bool isSupported = false;
            using (Configuration.Configuration configuration = ConfigurationFactory.GetInstance())
            {
                DeploymentValues targetDBInfo = configuration.GetProductDeploymentValues();
                isSupported = targetDBInfo.DatabaseType == TargetDBMS.SqlServer;
            }
            return isSupported;
        }

        private string[] GetTableNames()
        {
            string propertyValue = this.GetProperty(TableNamesKey, DefaultTableNames);
            // Splitting keeps surrounding spaces and empty entries, so a value such as "Tasks,
            // Workstat" yields "Tasks" and " Workstat".
            string[] tableNames = propertyValue.Split(',');
            return tableNames;
        }

        /// <summary>
        /// Returns true on the first index that exceeds both thresholds and stops scanning there;
        /// an empty collection returns false.
        /// </summary>
        private bool IsFragmentationUnhealthy(ICollection<SqlIndexFragmentationInfo> sqlIndexFragmentationInfos)
        {
            bool unhealthyFragmentationFound = false;
            int fragmentationThreshold = this.GetProperty<int>(DatabaseIndexHealthItemManager.FragmentationThresholdKey, DefaultFragmentationThreshold);
            int pageCountThreshold = this.GetProperty<int>(DatabaseIndexHealthItemManager.PageCountThresholdKey, DefaultPageCountThreshold);
            foreach (SqlIndexFragmentationInfo sqlIndexFragmentationInfo in sqlIndexFragmentationInfos)
            {
                // Both comparisons are strict, so small indexes are ignored. With the defaults, 45
                // percent fragmentation on 1200 pages is unhealthy. By contrast, 45 percent on 800
                // pages is not, and neither is exactly 30 percent on 5000 pages.
                if (sqlIndexFragmentationInfo.Fragmentation > fragmentationThreshold
                    && sqlIndexFragmentationInfo.Pages > pageCountThreshold)
                {
                    unhealthyFragmentationFound = true;
                    break;
                }
            }
            return unhealthyFragmentationFound;
        }

        /// <summary>
        /// Fills the StatusDetailsMetadataId template with the per-index listing, the two
        /// statistics flags as Boolean text, the item name and its properties.
        /// </summary>
        private LocalizedString BuildStatusDetails(SqlStatisticsInfo sqlStatisticsInfo, ICollection<SqlIndexFragmentationInfo> sqlIndexFragmentationInfos)
        {
            string formattedFragmentation = this.BuildFormattedFragmentation(sqlIndexFragmentationInfos);
            // The argument order must match placeholders {0} to {4} in the localized template
            // StatusDetailsMetadataId. Reordering them silently misplaces the values in the text.
            SystemLogLocalizedString statusDetails = new SystemLogLocalizedString(DatabaseIndexHealthItemManager.StatusDetailsMetadataId, 
                                                                                  // {0} = formatted fragmentation
                                                                                  formattedFragmentation,
                                                                                  // {1} = autoCreateStatistics
                                                                                  sqlStatisticsInfo.AutoCreateStatisticsEnabled.ToString(),
                                                                                  // {2} = autoUpdateStatistics
                                                                                  sqlStatisticsInfo.AutoUpdateStatisticsEnabled.ToString(),
                                                                                  // {3} = health item name
                                                                                  this.Name,
                                                                                  // {4} = health item properties
                                                                                  this.Properties.ToString()
                                                                                  );
            return statusDetails;
        }

        /// <summary>
        /// Builds one line per index, each ended by AppendLine; an empty collection gives an empty
        /// string.
        /// </summary>
        private string BuildFormattedFragmentation(ICollection<SqlIndexFragmentationInfo> sqlIndexFragmentationInfos)
        {
            System.Text.StringBuilder formattedFragmentation = new System.Text.StringBuilder();
            foreach (SqlIndexFragmentationInfo sqlIndexFragmentationInfo in sqlIndexFragmentationInfos)
            {
                string indexFragmentationForTableAndIndex = this.BuildFormattedFragmentation(sqlIndexFragmentationInfo);
                formattedFragmentation.AppendLine(indexFragmentationForTableAndIndex);
            }
            return formattedFragmentation.ToString();
        }

        private string BuildFormattedFragmentation(SqlIndexFragmentationInfo sqlIndexFragmentationInfo)
        {
            // Produces "table, index, fragmentation, pages"; the "0" format shows no decimals, so
            // 37.6 on 1500 pages of index IX_A in Tasks becomes "Tasks, IX_A, 38, 1500".
            string result = sqlIndexFragmentationInfo.TableName + ", "
                            + sqlIndexFragmentationInfo.IndexName + ", "
                            + sqlIndexFragmentationInfo.Fragmentation.ToString("0") + ", "
                            + sqlIndexFragmentationInfo.Pages;
            return result;
        }
    }
}
