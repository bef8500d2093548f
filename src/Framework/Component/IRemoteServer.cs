namespace TrackIt.Framework.Component
{
    /// <summary>
    /// A component's remoting server, as a hosting program starts and stops it.
    /// </summary>
    public interface IRemoteServer
    {
        bool EnableServerMode { get; set; }
        bool IsRunning { get; }
        string ServiceName { get; }
        string ImplementationAssemblyName { get; }
        InstanceInformation GetInstanceInformation();
        void Reinitialize(object initData);
        void Start();
        void Stop();
    }
}
