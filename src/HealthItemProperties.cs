using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// A health item's configured properties by name; ToString lists them.
    /// </summary>
    public sealed class HealthItemProperties : Dictionary<string, string>
    {
        public override string ToString()
        {
            return String.Join("; ", this.Select(property => property.Key + " = " + property.Value));
        }
    }
}
