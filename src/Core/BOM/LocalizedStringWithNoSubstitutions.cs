/*
 * A localized string whose template needs no substitutions; it passes an empty array.
 */
using System;

namespace TrackIt.Core.BOM
{
    [Serializable]
    public class LocalizedStringWithNoSubstitutions : LocalizedString
    {
        public LocalizedStringWithNoSubstitutions(int metadataId)
            : base(metadataId, new string[0])
        {
        }
    }
}
