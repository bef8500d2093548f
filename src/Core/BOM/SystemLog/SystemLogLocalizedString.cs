using System;

namespace TrackIt.Core.BOM.SystemLog
{
    /// <summary>
    /// A localized string for the system log and the texts stored beside it.
    /// </summary>
    [Serializable]
    public class SystemLogLocalizedString : LocalizedString
    {
        public SystemLogLocalizedString(int metadataId, params string[] substitutions)
            : base(metadataId, substitutions)
        {
        }
    }
}
