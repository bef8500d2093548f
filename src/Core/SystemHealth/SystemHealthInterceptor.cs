/*
 * Forwards each SystemHealth call to the secure delegator and adds the credentials stored by
 * OnInit to the business calls. Instance information, IsRunning and the lifecycle calls pass
 * straight through without credentials. Callers must set SecureDelegator and call OnInit before
 * making any business call.
 */
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth
{
    /// <summary>
    /// Stands between a SystemHealth instance and its secure delegator: keeps the caller's
    /// credentials and passes them with each business call. The deployment spec's InterceptorClass
    /// may name a subclass.
    /// </summary>
    public class SystemHealthInterceptor
    {
        /// <summary>
        /// This is null until OnInit runs; business calls made before then pass null credentials to
        /// the delegator.
        /// </summary>
        private SecurityCredentials _credentials;

        public ISystemHealthSecureDelegator SecureDelegator { get; set; }

        public virtual void OnInit(object initData)
        {
            // Throws InvalidCastException when initData is anything other than
            // SecurityCredentials; a null initData is accepted and stored.
            _credentials = (SecurityCredentials)initData;
        }

        public virtual void MonitorSystemHealth()
        {
            this.SecureDelegator.MonitorSystemHealth(_credentials);
        }

        public virtual string GetHealthItemSupportArticleUrl(string healthItemName)
        {
            return this.SecureDelegator.GetHealthItemSupportArticleUrl(_credentials, healthItemName);
        }

        public virtual void EnableHealthItem(DBSession dbSession, int healthItemId)
        {
            this.SecureDelegator.EnableHealthItem(_credentials, dbSession, healthItemId);
        }

        public virtual void DisableHealthItem(DBSession dbSession, int healthItemId)
        {
            this.SecureDelegator.DisableHealthItem(_credentials, dbSession, healthItemId);
        }

        public virtual InstanceInformation GetInstanceInformation()
        {
            return this.SecureDelegator.GetInstanceInformation();
        }

        public virtual bool IsRunning
        {
            get { return this.SecureDelegator.IsRunning; }
        }

        public virtual void OnReinit(object initData)
        {
            // The stored credentials stay as OnInit left them; only the delegator receives the new
            // initData.
            this.SecureDelegator.OnReinit(initData);
        }

        public virtual void OnRegister()
        {
            this.SecureDelegator.OnRegister();
        }

        public virtual void OnDispose()
        {
            this.SecureDelegator.OnDispose();
        }

        public virtual void OnRelease()
        {
            this.SecureDelegator.OnRelease();
        }
    }
}
