/*
 * How a component's instances are created, parsed by name from its deployment spec.
 */
namespace TrackIt.Framework.Component
{
    public enum InstanceCreationStrategyType
    {
        Singleton,
        AlwaysCreate,
        TransientInstance
    }
}
