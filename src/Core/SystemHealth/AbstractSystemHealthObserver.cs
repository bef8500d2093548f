using TrackIt.Core.DataAccess;

namespace TrackIt.Core.SystemHealth
{
    /// <summary>
    /// Hooks called before and after each call of a SystemHealth instance; a caller subclasses it
    /// and sets the instance's Observer.
    /// </summary>
    public abstract class AbstractSystemHealthObserver
    {
        public virtual void PreMonitorSystemHealth()
        {
        }

        public virtual void PostMonitorSystemHealth()
        {
        }

        public virtual void PreGetHealthItemSupportArticleUrl(string healthItemName)
        {
        }

        public virtual void PostGetHealthItemSupportArticleUrl(string healthItemName)
        {
        }

        public virtual void PreEnableHealthItem(DBSession dbSession, int healthItemId)
        {
        }

        public virtual void PostEnableHealthItem(DBSession dbSession, int healthItemId)
        {
        }

        public virtual void PreDisableHealthItem(DBSession dbSession, int healthItemId)
        {
        }

        public virtual void PostDisableHealthItem(DBSession dbSession, int healthItemId)
        {
        }
    }
}
