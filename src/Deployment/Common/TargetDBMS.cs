/*
 * The database product the deployment targets, parsed by name from configuration.
 */
namespace TrackIt.Deployment.Common
{
    public enum TargetDBMS
    {
        SqlServer,
        Oracle
    }
}
