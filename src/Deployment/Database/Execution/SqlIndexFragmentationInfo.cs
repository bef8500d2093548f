/*
 * One index's fragmentation result, as returned by SqlIndexFragmentationInfoQuery.
 */
namespace TrackIt.Deployment.Database.Execution
{
    public sealed class SqlIndexFragmentationInfo
    {
        public SqlIndexFragmentationInfo(string tableName, string indexName, double fragmentation, long pages)
        {
            TableName = tableName;
            IndexName = indexName;
            Fragmentation = fragmentation;
            Pages = pages;
        }

        public string TableName { get; private set; }
        public string IndexName { get; private set; }

        /// <summary>
        /// Average fragmentation of the index, in percent.
        /// </summary>
        public double Fragmentation { get; private set; }

        /// <summary>
        /// The number of pages the statistics function counted for the index.
        /// </summary>
        public long Pages { get; private set; }
    }
}
