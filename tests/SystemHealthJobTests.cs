/*
 * Tests the component's operations through SystemHealthFactory in the same process that hosts the
 * service, so the factory hands back the local implementation. Each case seeds the store through
 * TestService, using a callback that sets the StatusType of chosen items. It then runs one
 * operation on a disposable instance and reads rows back to check status, description and the
 * system log. Items are addressed by id, and the log summary shows that item 1 is the one named
 * Database Index.
 */
using System;
using System.Data;
using System.IO;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;
using Xunit;

namespace TrackIt.Core.SystemHealth.Tests
{
    /// <summary>
    /// The component's jobs through SystemHealthFactory, in the process that hosts the service.
    /// </summary>
    public class SystemHealthJobTests
    {
        public SystemHealthJobTests()
        {
            TestService.EnsureStarted();
        }

        [Fact]
        public void MonitorSystemHealthStoresEachItemsStatusAndLeavesADisabledItem()
        {
            // Item 2 is seeded Disabled so the test can show the monitor cycle skips it; the last
            // assertion checks it is still Disabled.
            TestService.Seed(dataSet => TestService.SetStatus(dataSet, 2, "Disabled"));

            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                // Because this process hosts the service, the factory returns SystemHealthLocal
                // and not a remote.
                Assert.IsType<SystemHealthImpl.SystemHealthLocal>(instance);
                instance.MonitorSystemHealth();
            }

            DataRow index = TestService.HealthItemRow(1);
            Assert.Equal("Normal", index["StatusType"]);
            Assert.Equal("Database indexes and statistics settings are healthy.", index["StatusDescription"]);
            // Contains checks one entry inside the details text instead of comparing the whole
            // value.
            Assert.Contains("Tasks, IX_Tasks_Status, 18, 2300", (string)index["StatusDetails"]);
            Assert.Equal("Disabled", TestService.HealthItemRow(2)["StatusType"]);
        }

        [Fact]
        public void EnableChangesOnlyADisabledItemAndLogsTheChange()
        {
            TestService.Seed(dataSet =>
            {
                TestService.SetStatus(dataSet, 1, "Disabled");
                TestService.SetStatus(dataSet, 2, "Normal");
            });

            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                instance.EnableHealthItem(new DBSession(), 1);
                // Item 2 is Normal, so enabling it changes nothing and writes no log row, which
                // leaves the count at one.
                instance.EnableHealthItem(new DBSession(), 2);
            }

            Assert.Equal("Unknown", TestService.HealthItemRow(1)["StatusType"]);
            Assert.Equal("The status has not been evaluated yet.", TestService.HealthItemRow(1)["StatusDescription"]);
            Assert.Equal("Normal", TestService.HealthItemRow(2)["StatusType"]);
            // Rows[0] is the single log row, written for item 1's change.
            DataRow log = TestService.ReadDatabase().Tables["SystemLog"].Rows[0];
            Assert.Equal(1, TestService.SystemLogCount());
            Assert.Equal("Health item Database Index changed", log["Summary"]);
            Assert.Equal("SystemDataChanged", log["EventType"]);
        }

        [Fact]
        public void DisableChangesEveryOtherStateAndLeavesADisabledItem()
        {
            TestService.Seed(dataSet =>
            {
                TestService.SetStatus(dataSet, 1, "NeedsAttention");
                TestService.SetStatus(dataSet, 2, "Disabled");
            });

            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                instance.DisableHealthItem(new DBSession(), 1);
                // Item 2 is already Disabled, so this call is expected to change nothing and log
                // nothing.
                instance.DisableHealthItem(new DBSession(), 2);
            }

            Assert.Equal("Disabled", TestService.HealthItemRow(1)["StatusType"]);
            Assert.Equal("The health item is disabled.", TestService.HealthItemRow(1)["StatusDescription"]);
            Assert.Equal(1, TestService.SystemLogCount());
        }

        [Fact]
        public void SupportArticleUrlIsThatOfTheItemWithThatExactName()
        {
            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                Assert.Equal("https://support.example.com/articles/database-recoverability-health",
                             instance.GetHealthItemSupportArticleUrl("Database Recoverability"));
                Assert.Throws<SystemHealthException>(() => instance.GetHealthItemSupportArticleUrl(""));
                // The name must match exactly: the lowercase spelling of an existing item still
                // throws.
                Assert.Throws<SystemHealthException>(() => instance.GetHealthItemSupportArticleUrl("database recoverability"));
            }
        }

        [Fact]
        public void ReinitializeReachesTheImplementationAndTheComponentStillAnswers()
        {
            TestService.Seed();
            // Console output is redirected so the reinitialize message can be checked; the finally
            // block puts the original writer back even if Reinitialize throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                TestService.EnsureStarted().Reinitialize(null);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Reinitializing SystemHealth Service...", output.ToString());
            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                Assert.Equal("https://support.example.com/articles/database-index-health", instance.GetHealthItemSupportArticleUrl("Database Index"));
                // Running a monitor cycle after reinitializing shows the component still works,
                // and item 1 is expected to come out Normal.
                instance.MonitorSystemHealth();
            }
            Assert.Equal("Normal", TestService.HealthItemRow(1)["StatusType"]);
        }

        [Fact]
        public void InstanceInformationNamesTheImplementationAndTheServiceRuns()
        {
            // The server's own information is read so its Uri can be compared with what the
            // factory instance reports.
            InstanceInformation serverInformation = TestService.EnsureStarted().GetInstanceInformation();
            using (SystemHealth instance = SystemHealthFactory.GetInstance(TestService.Credentials))
            {
                InstanceInformation information = instance.GetInstanceInformation();
                Assert.True(instance.IsRunning);
                Assert.Equal("TrackIt.Core.SystemHealth.SystemHealthImpl.SystemHealthImpl", information.ImplementationClassName);
                // Port is reported as a string, so it is compared against the text form.
                Assert.Equal("48123", information.Port);
                Assert.Equal(information.Uri, serverInformation.Uri);
            }
        }
    }
}
