using System;
using System.Data;
using TrackIt.Core.Credential;
using TrackIt.Core.SystemHealth.SystemHealthImpl;
using Xunit;

namespace TrackIt.Core.SystemHealth.Tests
{
    /// <summary>
    /// The rules the health items and the credentials context rest on.
    /// </summary>
    public class HealthItemRuleTests
    {
        /// <summary>
        /// When manager is given, it replaces the configured one at itemIndex. Managers are indexed
        /// from zero in the factory list, but the stored row is read with itemIndex + 1.
        /// </summary>
        private static DataRow Evaluate(int itemIndex, Action<DataSet> change, HealthItemManager manager = null)
        {
            TestService.Seed(change);
            (manager ?? HealthItemManagerFactory.GetAll(TestService.Credentials)[itemIndex]).EvaluateStatus(TestService.Credentials);
            return TestService.HealthItemRow(itemIndex + 1);
        }

        private static void SetIndexStats(DataSet dataSet, double fragmentation, long pages)
        {
            // Edits the stats row for database_id 5, object_id 102, index_id 1. If the seed lacks
            // that row, the [0] throws.
            DataRow stats = dataSet.Tables["sys.dm_db_index_physical_stats"].Select("database_id = 5 AND object_id = 102 AND index_id = 1")[0];
            stats["avg_fragmentation_in_percent"] = fragmentation;
            stats["page_count"] = pages;
        }

        /// <summary>
        /// Drops TrackIt's backupset rows, then adds a "D" row for fullAge and an "L" row for
        /// logAge, each finished that long before now. A null age adds no row.
        /// </summary>
        private static void SetBackups(DataSet dataSet, int recoveryModel, TimeSpan? fullAge, TimeSpan? logAge)
        {
            dataSet.Tables["sys.databases"].Select("name = 'TrackIt'")[0]["recovery_model"] = recoveryModel;
            DataTable backups = dataSet.Tables["msdb.dbo.backupset"];
            // Loops over the array that Select returned, so deleting rows inside the loop does not
            // disturb the enumeration.
            foreach (DataRow row in backups.Select("database_name = 'TrackIt'"))
            {
                row.Delete();
            }
            if (fullAge.HasValue)
            {
                backups.Rows.Add("TrackIt", "D", DateTime.Now - fullAge.Value);
            }
            if (logAge.HasValue)
            {
                backups.Rows.Add("TrackIt", "L", DateTime.Now - logAge.Value);
            }
        }

        [Fact]
        public void IndexItemNeedsAttentionOnlyAboveBothThresholdsOrWithStatisticsOff()
        {
            // 30% at 5000 pages and 80% at 1000 pages stay Normal, while 30.4% at 1001 pages needs
            // attention. Both thresholds must be passed together.
            Assert.Equal("Normal", Evaluate(0, dataSet => SetIndexStats(dataSet, 30, 5000))["StatusType"]);
            Assert.Equal("Normal", Evaluate(0, dataSet => SetIndexStats(dataSet, 80, 1000))["StatusType"]);
            DataRow fragmented = Evaluate(0, dataSet => SetIndexStats(dataSet, 30.4, 1001));
            Assert.Equal("NeedsAttention", fragmented["StatusType"]);
            Assert.Equal("Database indexes are fragmented or automatic statistics are off.", fragmented["StatusDescription"]);
            // Turning automatic statistics creation off is enough on its own for NeedsAttention.
            Assert.Equal("NeedsAttention", Evaluate(0, dataSet => dataSet.Tables["sys.databases"].Select("name = 'TrackIt'")[0]["is_auto_create_stats_on"] = false)["StatusType"]);
        }

        [Fact]
        public void IndexItemSplitsTableNamesOnCommasOnlyAndListsEachIndex()
        {
            HealthItemProperties properties = new HealthItemProperties();
            properties.Add("TableNames", "Tasks, DBChangelog");
            HealthItemDescriptor descriptor = new HealthItemDescriptor(1, "Database Index", typeof(DatabaseIndexHealthItemManager).FullName, "", properties);

            // A null change leaves the seeded data as it is. For "Tasks, DBChangelog" the expected
            // details list only the Tasks indexes, one per line, and echo the property as it was
            // written.
            string details = (string)Evaluate(0, null, new DatabaseIndexHealthItemManager(descriptor))["StatusDetails"];

            Assert.Equal("Indexes (table, index, fragmentation, pages):\nTasks, PK_Tasks, 8, 5400\nTasks, IX_Tasks_Status, 18, 2300\n"
                         + "Auto create statistics: True\nAuto update statistics: True\nHealth item: Database Index\nProperties: TableNames = Tasks, DBChangelog",
                         details.Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void RecoverabilityChecksTheLogBackupUnlessRecoveryIsSimple()
        {
            TimeSpan recent = TimeSpan.FromHours(2);
            // With model 1, a full backup two days old needs attention. With model 2, a missing
            // log backup needs attention and prints "-". With model 3, SIMPLE in sys.databases, no
            // log backup is still Normal, but a missing full backup is not.
            Assert.Equal("Normal", Evaluate(1, dataSet => SetBackups(dataSet, 1, recent, recent))["StatusType"]);
            Assert.Equal("NeedsAttention", Evaluate(1, dataSet => SetBackups(dataSet, 1, TimeSpan.FromDays(2), recent))["StatusType"]);
            DataRow noLogBackup = Evaluate(1, dataSet => SetBackups(dataSet, 2, recent, null));
            Assert.Equal("NeedsAttention", noLogBackup["StatusType"]);
            Assert.Contains("Time since last transaction log backup: -\nRecovery model: BulkLogged", (string)noLogBackup["StatusDetails"]);
            Assert.Equal("Normal", Evaluate(1, dataSet => SetBackups(dataSet, 3, recent, null))["StatusType"]);
            Assert.Equal("NeedsAttention", Evaluate(1, dataSet => SetBackups(dataSet, 3, null, recent))["StatusType"]);
        }

        [Fact]
        public void AnItemWhoseEvaluationFailsIsStoredAsUnreachable()
        {
            // Deleting TrackIt's sys.databases row makes evaluation fail. The failure is stored as
            // an Unreachable row rather than thrown to the test.
            DataRow row = Evaluate(1, dataSet => dataSet.Tables["sys.databases"].Select("name = 'TrackIt'")[0].Delete());

            Assert.Equal("Unreachable", row["StatusType"]);
            Assert.StartsWith("The health item could not be evaluated: ", (string)row["StatusDescription"]);
        }

        [Fact]
        public void CredentialsAreInContextOnlyDuringASecureCall()
        {
            TestService.Seed();
            SystemHealthImpl.SystemHealthImpl impl = new SystemHealthImpl.SystemHealthImpl();
            SystemHealthSecure secure = new SystemHealthSecure(impl);

            // The secured call makes the credentials available to impl while it runs. Afterwards a
            // direct call on impl finds none in context and throws.
            secure.MonitorSystemHealth(TestService.Credentials);

            Assert.Equal("Normal", TestService.HealthItemRow(1)["StatusType"]);
            Assert.Throws<CredentialsNotInContextException>(() => impl.MonitorSystemHealth());
        }
    }
}
