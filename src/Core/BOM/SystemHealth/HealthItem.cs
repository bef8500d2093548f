/*
 * Holds one health item row: its id, its name and its last status, all stored as plain text.
 * SetStatus replaces that status with a HealthStatus by rendering the status's localized strings
 * to text.
 */
namespace TrackIt.Core.BOM.SystemHealth
{
    /// <summary>
    /// A row of table HealthItem: a health item and its last status, as text.
    /// </summary>
    public sealed class HealthItem
    {
        public HealthItem(int id, string name, HealthStatusType statusType, string statusDescription, string statusDetails)
        {
            Id = id;
            Name = name;
            StatusType = statusType;
            StatusDescription = statusDescription;
            StatusDetails = statusDetails;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public HealthStatusType StatusType { get; private set; }
        public string StatusDescription { get; private set; }
        public string StatusDetails { get; private set; }

        public void SetStatus(HealthStatus status)
        {
            StatusType = status.Type;
            // Rendering goes through LocalizedString.ToString, so the templates file must load.
            // Description must not be null, while a null Details is kept as null.
            StatusDescription = status.Description.ToString();
            StatusDetails = (status.Details == null) ? null : status.Details.ToString();
        }
    }
}
