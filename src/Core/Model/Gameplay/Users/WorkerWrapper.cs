/*
 * Editable worker wrapper. It fills the worker slots once at construction and again through
 * UpdateOnFullUserRefresh, both via the inherited Update.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Users
{
    public class WorkerWrapper : WorkerWrapperReadOnly
    {
        public WorkerWrapper(User user, UserWrapper userWrapper)
            : base(user, userWrapper)
        {
            Update();
        }

        public void UpdateOnFullUserRefresh()
        {
            Update();
        }
    }
}
