using System;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth
{
    /// <summary>
    /// What an interceptor hands its calls to, with the caller's credentials: the secure wrapper
    /// of the implementation in this process, or the proxy of the remote service.
    /// </summary>
    public interface ISystemHealthSecureDelegator : IDisposable
    {
        void MonitorSystemHealth(SecurityCredentials credentials);
        string GetHealthItemSupportArticleUrl(SecurityCredentials credentials, string healthItemName);
        void EnableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId);
        void DisableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId);
        InstanceInformation GetInstanceInformation();
        bool IsRunning { get; }
        string Host { get; set; }
        int Port { get; set; }
        void OnInit(object initData);
        void OnReinit(object initData);
        void OnRegister();
        void OnDispose();
        void OnRelease();
    }
}
