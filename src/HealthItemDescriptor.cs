namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// A configured health item: its HealthItem row, its name, the class of its manager, its
    /// support article and its properties.
    /// </summary>
    public sealed class HealthItemDescriptor
    {
        public HealthItemDescriptor(int id, string name, string className, string supportArticleUrl, HealthItemProperties properties)
        {
            Id = id;
            Name = name;
            ClassName = className;
            SupportArticleUrl = supportArticleUrl;
            Properties = properties;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string ClassName { get; private set; }
        public string SupportArticleUrl { get; private set; }
        public HealthItemProperties Properties { get; private set; }
    }
}
