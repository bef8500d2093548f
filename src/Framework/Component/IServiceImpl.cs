namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Marks the class that implements a component's service.
    /// </summary>
    public interface IServiceImpl
    {
    }
}
