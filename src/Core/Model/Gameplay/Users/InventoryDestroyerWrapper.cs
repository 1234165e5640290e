using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Workers that destroy inventory items: a regular count from construction data plus additional
    /// workers with expiry times.
    /// </summary>
    public abstract class InventoryDestroyerWrapperReadOnly : BaseWorkerWrapper
    {
        protected readonly ConstructionData ConstructionData;


        protected InventoryDestroyerWrapperReadOnly(User user, UserWrapper userWrapper) : base(userWrapper)
        {
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();

            // The slot array is sized for the regular count plus the maximum additional count. For
            // example, 1 regular and 2 additional give 3 slots.
            int maxInventoryDestroyers = ConstructionData.InventoryDestroyersCount + StaticData.Current.ConstructionData.MaxAdditionalInventoryDestroyersCount;
            Workers = new WorkerInfo[maxInventoryDestroyers];
            for (int i = 0; i < maxInventoryDestroyers; i++)
            {
                Workers[i] = new WorkerInfo();
            }
        }

        public bool MaxAdditionalDestroyersCountReached()
        {
            var data = StaticData.Current.ConstructionData;
            var destroyerCount = GetAdditional().Count;
            return destroyerCount >= data.MaxAdditionalInventoryDestroyersCount;
        }

        public override int GetRegular()
        {
            return ConstructionData.InventoryDestroyersCount;
        }


        public override List<DateTime> GetAdditional()
        {
            // A null expiry list reads as a new empty list that is not stored, so adding to it is
            // lost.
            return ConstructionData.AdditionalInvenoryDestroyerExpireDateTimes ?? new List<DateTime>();
        }

        protected override SceneObject[] InProgress()
        {
            return User.Inventory.GetPowderingInventoryItems().ToArray();
        }

        protected override bool TimeValidationEnabled()
        {
            return AppModel.Settings.Features.Shop.InventoryItemDestroyerTimeValidationEnabled;
        }

        public override List<int> AdditionalWorkerIds
        {
            get { return StaticData.Current.BlackMarketData.AdditionalDestroyWorkersIds;  }
        }

        public override Resources GetWorkerNextPrice()
        {
            // Priced from the first additional worker id; an empty id list yields 0.
            return User.Shop.GetBlackMarketItemPrice(AdditionalWorkerIds.FirstOrDefault());
        }
    }

    public class InventoryDestroyerWrapper : InventoryDestroyerWrapperReadOnly
    {
        public InventoryDestroyerWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
        {
            // Fills the worker slots before first use; UpdateOnFullUserRefresh repeats this.
            UpdateImpl();
        }

        public void UpdateOnFullUserRefresh()
        {
            UpdateImpl();
        }
        
        public void UpdateImpl()
        {
            Update();
        }
    }
}
