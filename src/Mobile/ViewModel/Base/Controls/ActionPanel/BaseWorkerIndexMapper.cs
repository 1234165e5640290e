/*
 * Maps a worker-slot index to a WorkerInfo from one of the user's three worker collections; the
 * worker type given to the constructor picks the collection. Subclasses can override GetWorkerInfo
 * to reorder the slots and still use GetWrapper.
 */
using System;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class BaseWorkerIndexMapper
    {
        protected readonly ConstructionWorkerHelper.WorkerTypes WorkerTypeId;

        public BaseWorkerIndexMapper(ConstructionWorkerHelper.WorkerTypes typeId)
        {
            WorkerTypeId = typeId;
        }

        public virtual WorkerInfo GetWorkerInfo(UserReadGuard user, int index)
        {
            var wrapper = GetWrapper(user);
            // Indices outside 0 to MaxCount-1 return null instead of throwing.
            if (index < 0 || index >= wrapper.MaxCount)
                return null;

            return wrapper.Workers[index];
        }

        /// <summary>
        /// Any other worker type throws here. The constructor does not check the type, so an
        /// unsupported type fails at the first lookup.
        /// </summary>
        protected BaseWorkerWrapper GetWrapper(UserReadGuard user)
        {
            switch (WorkerTypeId)
            {
                case ConstructionWorkerHelper.WorkerTypes.BuildWorker:
                    return user.Workers;
                case ConstructionWorkerHelper.WorkerTypes.ResearchWorker:
                    return user.Researchers;
                case ConstructionWorkerHelper.WorkerTypes.DestroyWorker:
                    return user.InventoryDestroyers;
                default:
                    throw new Exception("Invalid worker TypeId!");
            }
        }
    }
}
