using System.Data.Common;

namespace TrackIt.Deployment
{
    /// <summary>
    /// A query on the database's own metadata, run by SystemDeployment.QueryMetadata.
    /// </summary>
    public abstract class MetadataQuery<T>
    {
        public abstract T Execute(DbConnection connection);
    }
}
