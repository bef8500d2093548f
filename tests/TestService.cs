using System;
using System.Data;
using System.IO;
using System.Threading;
using TrackIt.Core.Credential;
using TrackIt.Core.SystemHealth.SystemHealthImpl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackIt.Core.SystemHealth.Tests
{
    /// <summary>
    /// The service, started once in this process on the configured port, and the stand-in's
    /// database file, seeded from the untouched sample for each case.
    /// </summary>
    internal static class TestService
    {
        public static readonly SecurityCredentials Credentials = new SecurityCredentials("tester");

        private static readonly SystemHealthServer Server = new SystemHealthServer();

        private static bool _started;

        private static string DatabaseFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrackItDB.xml"); }
        }

        public static SystemHealthServer EnsureStarted()
        {
            lock (Server)
            {
                // A process registers the service once; a stopped service is not started again.
                if (!_started)
                {
                    _started = true;
                    // Server mode off: Start returns once the service is registered, and its own
                    // thread ends, so Stop never aborts a test's thread.
                    Thread thread = new Thread(Server.Start);
                    thread.Start();
                    thread.Join();
                }
            }
            return Server;
        }

        public static void Seed(Action<DataSet> change = null)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleDB.xml"), XmlReadMode.ReadSchema);
            if (change != null)
            {
                change(dataSet);
            }
            dataSet.WriteXml(DatabaseFile, XmlWriteMode.WriteSchema);
        }

        public static DataSet ReadDatabase()
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(DatabaseFile, XmlReadMode.ReadSchema);
            return dataSet;
        }

        public static DataRow HealthItemRow(int id)
        {
            return ReadDatabase().Tables["HealthItem"].Rows.Find(id);
        }

        public static int SystemLogCount()
        {
            return ReadDatabase().Tables["SystemLog"].Rows.Count;
        }

        public static void SetStatus(DataSet dataSet, int id, string statusType)
        {
            dataSet.Tables["HealthItem"].Rows.Find(id)["StatusType"] = statusType;
        }
    }
}
