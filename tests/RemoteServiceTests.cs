/*
 * Exercises the health component across a remote boundary: a SystemHealthRemote opened with the
 * shared test credentials forwards each call to the service that TestService starts, and
 * assertions read the stored rows back through TestService. The constructor makes sure the service
 * is up before every case, so all cases share one running service. The stop case ends that
 * service, then sets the proxy flag back in a finally block so later cases can still reach it. The
 * last case runs a SystemHealthMonitor on its own thread and polls the store until its first cycle
 * has written a status.
 */
using System;
using System.Security;
using System.Threading;
using TrackIt.Core.DataAccess;
using TrackIt.Core.SystemHealth.SystemHealthImpl;
using Xunit;

namespace TrackIt.Core.SystemHealth.Tests
{
    /// <summary>
    /// A SystemHealthRemote reaches the service over tcp on localhost; the monitor service runs
    /// its cycles through the factory.
    /// </summary>
    public class RemoteServiceTests
    {
        public RemoteServiceTests()
        {
            TestService.EnsureStarted();
        }

        /// <summary>
        /// Returns an instance already initialized with the test credentials; each caller disposes
        /// it through a using block.
        /// </summary>
        private static SystemHealth CreateRemote()
        {
            SystemHealth remote = new SystemHealthRemote();
            remote.OnInit(TestService.Credentials);
            return remote;
        }

        [Fact]
        public void RemoteInstanceRunsEveryCallOnTheService()
        {
            // Item 1 starts Disabled, so the monitor cycle below has to leave it as it is while
            // item 2 gets evaluated.
            TestService.Seed(dataSet => TestService.SetStatus(dataSet, 1, "Disabled"));

            using (SystemHealth remote = CreateRemote())
            {
                Assert.True(remote.IsRunning);
                Assert.Equal("Remote", remote.GetInstanceInformation().InstanceType);
                Assert.Equal("https://support.example.com/articles/database-index-health", remote.GetHealthItemSupportArticleUrl("Database Index"));
                // An empty item name is rejected with an exception rather than answered with an
                // empty URL.
                Assert.Throws<SystemHealthException>(() => remote.GetHealthItemSupportArticleUrl(""));

                remote.MonitorSystemHealth();
                Assert.Equal("Disabled", TestService.HealthItemRow(1)["StatusType"]);
                Assert.Equal("NeedsAttention", TestService.HealthItemRow(2)["StatusType"]);

                remote.EnableHealthItem(new DBSession(), 1);
                Assert.Equal("Unknown", TestService.HealthItemRow(1)["StatusType"]);
                remote.DisableHealthItem(new DBSession(), 2);
                Assert.Equal("Disabled", TestService.HealthItemRow(2)["StatusType"]);
                // The expected count of two matches the one enable and one disable call, so the
                // monitor cycle is expected to add no log rows.
                Assert.Equal(2, TestService.SystemLogCount());
            }
        }

        [Fact]
        public void ServiceTakesNoReferenceToACallersObject()
        {
            SystemHealthRemoteProxy proxy = (SystemHealthRemoteProxy)Activator.GetObject(typeof(SystemHealthRemoteProxy), new RemotingHelper().GetRemoteURI());
            // A MarshalByRefObject from the caller passed to OnReinit is expected to be refused
            // with SecurityException, so the service never keeps a reference back into the calling
            // process.
            Assert.Throws<SecurityException>(() => proxy.OnReinit(new CallerObject()));
        }

        private sealed class CallerObject : MarshalByRefObject
        {
        }

        [Fact]
        public void StopEndsTheService()
        {
            SystemHealthServer server = TestService.EnsureStarted();
            try
            {
                server.Stop();
                Assert.False(server.IsRunning);
                using (SystemHealth remote = CreateRemote())
                {
                    // Once the server is stopped, a newly initialized remote still opens, but its
                    // first call fails with SystemHealthException.
                    Assert.Throws<SystemHealthException>(() => remote.MonitorSystemHealth());
                }
            }
            finally
            {
                // Lets the other cases reach the service again, as they would after a new start.
                SystemHealthRemoteProxy.IsEnabled = true;
            }
        }

        [Fact]
        public void MonitorServiceRunsItsFirstCycleAndStops()
        {
            TestService.Seed();
            SystemHealthMonitor monitor = new SystemHealthMonitor();
            // Start is run on its own thread so the test can poll the store while the monitor
            // loops.
            Thread thread = new Thread(monitor.Start);
            thread.Start();
            // Polls at most 300 times at 100 ms, about 30 seconds, until item 2 leaves Unknown,
            // which marks the end of the first cycle.
            for (int wait = 0; wait < 300 && "Unknown".Equals(TestService.HealthItemRow(2)["StatusType"]); wait++)
            {
                Thread.Sleep(100);
            }
            monitor.Stop();

            // Join returns false if the thread is still running after 10 seconds, which would mean
            // Stop did not end the monitor loop.
            Assert.True(thread.Join(10000));
            Assert.Equal("Normal", TestService.HealthItemRow(1)["StatusType"]);
            Assert.Equal("NeedsAttention", TestService.HealthItemRow(2)["StatusType"]);
        }
    }
}
