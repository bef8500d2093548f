/*
 * Writes messages under the category "Configuration". Info goes through Log.InfoForce, and Error
 * appends the exception's text after a colon.
 */
using System;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.Configuration
{
    public static class ConfigurationLog
    {
        private const string Category = "Configuration";

        public static void Info(string message)
        {
            Log.InfoForce(Category, message);
        }

        public static void Error(Exception exception, string message)
        {
            Log.Error(Category, message + ": " + exception);
        }
    }
}
