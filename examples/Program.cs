/*
 * Command-line client of the SystemHealth component. It registers an HTTP client channel that
 * sends binary messages, signs in through the Security component, and takes a SystemHealth
 * instance for those credentials. It then runs the one operation named by the first argument,
 * using the second argument as that operation's input. The exit code is 0 on success, 2 when the
 * command is unknown or missing, and 1 when signing in or the operation throws.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth.Example
{
    /// <summary>
    /// A caller of the SystemHealth component: signs in, takes an instance from
    /// SystemHealthFactory and runs the one call its command line names.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// This is printed to standard error with exit code 2 whenever the first argument matches
        /// no case, which includes a call with no arguments at all.
        /// </summary>
        private const string Usage = "usage: monitor | url NAME | enable ID | disable ID | info";

        private static int Main(string[] args)
        {
            // Over http the service reads binary messages only; the default http client channel sends SOAP.
            ChannelServices.RegisterChannel(new HttpClientChannel((string)null, new BinaryClientFormatterSinkProvider()), false);
            // Mono's http client keeps earlier calls' connections open, and allows two per host by default.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            try
            {
                SecurityCredentials credentials;
                // The Security instance is disposed as soon as Login returns; only the credentials
                // it produced are carried on to SystemHealthFactory.
                using (TrackIt.Core.Security.Security security = SecurityFactory.GetInstance())
                {
                    credentials = security.Login("SystemHealthExample", "example");
                }

                using (SystemHealth systemHealth = SystemHealthFactory.GetInstance(credentials))
                {
                    // A missing second argument becomes the empty string. So "enable" or "disable"
                    // without an id fails in Int32.Parse with a FormatException, and the program
                    // exits with 1.
                    string argument = (args.Length > 1) ? args[1] : "";
                    switch ((args.Length > 0) ? args[0] : "")
                    {
                        case "monitor":
                            systemHealth.MonitorSystemHealth();
                            Console.WriteLine("Evaluated every health item and stored its status.");
                            break;
                        case "url":
                            Console.WriteLine(systemHealth.GetHealthItemSupportArticleUrl(argument));
                            break;
                        case "enable":
                            // A new DBSession is built for each enable or disable call and handed
                            // to the component as it is.
                            systemHealth.EnableHealthItem(new DBSession(), Int32.Parse(argument));
                            Console.WriteLine("Enabled health item " + argument + " (a disabled item becomes Unknown).");
                            break;
                        case "disable":
                            systemHealth.DisableHealthItem(new DBSession(), Int32.Parse(argument));
                            Console.WriteLine("Disabled health item " + argument + ".");
                            break;
                        case "info":
                            InstanceInformation information = systemHealth.GetInstanceInformation();
                            Console.WriteLine("URI: " + information.Uri);
                            Console.WriteLine("Instance type: " + information.InstanceType);
                            Console.WriteLine("Implementation: " + information.ImplementationClassName + " " + information.ImplementationAssemblyVersion);
                            // IsRunning is read from the SystemHealth instance itself, not from
                            // the InstanceInformation printed above.
                            Console.WriteLine("IsRunning: " + systemHealth.IsRunning);
                            break;
                        default:
                            Console.Error.WriteLine(Usage);
                            // Returning here still disposes systemHealth, because the return
                            // leaves the using block.
                            return 2;
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Only the top-level message is printed; inner exceptions and the stack trace are
                // not shown.
                Console.Error.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }
    }
}
