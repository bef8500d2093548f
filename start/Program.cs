using System;
using System.Threading;
using TrackIt.Core.SystemHealth.SystemHealthImpl;

namespace TrackIt.Core.SystemHealth.Service
{
    /// <summary>
    /// Hosts the SystemHealth service in server mode on its own thread and runs the monitor
    /// service on the main thread until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            SystemHealthServer server = new SystemHealthServer();
            server.EnableServerMode = true;
            new Thread(server.Start).Start();
            while (!server.IsRunning)
            {
                Thread.Sleep(100);
            }

            SystemHealthMonitor monitor = new SystemHealthMonitor();
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                monitor.Stop();
            };
            monitor.Start();
            server.Stop();
        }
    }
}
