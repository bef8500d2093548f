/*
 * Supplies an object for a class name according to some creation strategy.
 */
namespace TrackIt.Framework.Component
{
    public interface IInstanceCreationStrategy
    {
        object GetInstance(string className);
    }
}
