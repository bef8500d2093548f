/*
 * Hands out one shared instance per class name for the whole process: it is built by reflection on
 * first request and cached in a static dictionary, and the lock ensures concurrent first calls for
 * a name create only one instance.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// One instance per class name in the process.
    /// </summary>
    public sealed class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
    {
        private static readonly Dictionary<string, object> Instances = new Dictionary<string, object>();

        public object GetInstance(string className)
        {
            lock (Instances)
            {
                object instance;
                if (!Instances.TryGetValue(className, out instance))
                {
                    // The class needs a public parameterless constructor. An unknown name throws
                    // here and caches nothing, so a later call tries again.
                    instance = Activator.CreateInstance(Type.GetType(className, true));
                    Instances[className] = instance;
                }
                return instance;
            }
        }
    }
}
