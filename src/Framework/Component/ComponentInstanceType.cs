/*
 * Where a component instance runs, as named in its deployment spec.
 */
namespace TrackIt.Framework.Component
{
    public enum ComponentInstanceType
    {
        Local,
        Remote,
        RemotingInstance
    }
}
