/*
 * Small helpers giving the managed id of the calling thread and the version of the assembly that
 * defines an object's type.
 */
using System.Threading;

namespace TrackIt.Utility.Common
{
    public static class SystemUtility
    {
        public static int CurrentThreadId
        {
            get { return Thread.CurrentThread.ManagedThreadId; }
        }

        public static string GetAssemblyVersionAsString(object instance)
        {
            // instance must not be null, since its type is read directly.
            return instance.GetType().Assembly.GetName().Version.ToString();
        }
    }
}
