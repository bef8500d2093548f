using System;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// A new instance on every call.
    /// </summary>
    public sealed class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
    {
        public object GetInstance(string className)
        {
            return Activator.CreateInstance(Type.GetType(className, true));
        }
    }
}
