/*
 * Drives the popup shown when a build, research or destroy worker is needed. On each refresh it
 * picks the user's worker collection for the current worker type, counts owned extra-worker items
 * and looks for a matching quest pack item. From that it derives the busy, can-activate and
 * button-text flags. OnBuyWorker and GoToAggresivePack act on those flags: they use or buy a
 * worker, or open the aggressive packs form. The fields `_wrapper` and `_itemInAggresivePack` are
 * filled by RefreshWorkerType, so the helpers that read them rely on a refresh having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Forms.BuildingShop;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryConstructionAvailabilityContext : ConstructionAvailabilityContext
    {
        /// <summary>
        /// Worker collection for the current WorkerType, set by GetWrapper during RefreshWorkerType
        /// and read by GetUserWorkerItems, WorkerInAggresivePack and SetRecommendationForDestroyer.
        /// </summary>
        private BaseWorkerWrapper _wrapper;
        /// <summary>
        /// Item id found in the user's quests for this worker type; the code treats null as no pack
        /// offer, which disables that route in CanActivate, the button text and GoToAggresivePack.
        /// </summary>
        private int? _itemInAggresivePack;
        public readonly ContextList<BuildingShopWorkerItemContext> Workers = new ContextList<BuildingShopWorkerItemContext>();
        public readonly InventoryItemInfoContext ItemInfo = new InventoryItemInfoContext();

        public readonly BoolProperty CanActivate = new BoolProperty();
        public readonly BoolProperty AllWorkersAreBusy = new BoolProperty();
        public readonly BoolProperty HasItemInProgress = new BoolProperty();
        public readonly BoolProperty UserHasItems = new BoolProperty();

        public readonly IntProperty Type = new IntProperty();
        public readonly IntProperty AdditionalWorkerItemsCount = new IntProperty();
        public readonly IntProperty WorkerIcon = new IntProperty();
        public readonly StringProperty BoostBtnText = new StringProperty();

        protected override void Subscribe(UserReadGuard user)
        {
            // Adds worker, destroyer and researcher collection changes plus sector building events
            // to whatever the base subscribes to.
            base.Subscribe(user);

            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.Enable(user.InventoryDestroyers.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished);
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingUpgradeStarted);
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsAdded);
        }

        protected override void RefreshWorkerType(UserReadGuard user)
        {
            base.RefreshWorkerType(user);
            // Item info and the builder icon, count and name are refreshed before the
            // wrapper-dependent flags below, because none of them reads `_wrapper`.
            RefreshItemInfo(user);
            SetBuilders(user);

            // The worker list is only rebuilt for build workers; for other types Workers keeps
            // whatever it already holds.
            if (WorkerType == ConstructionWorkerHelper.WorkerTypes.BuildWorker)
                SetBuildersParams(user);

            // Must come before WorkerInAggresivePack and GetUserWorkerItems, which both read
            // `_wrapper`.
            _wrapper = GetWrapper(user);
            _itemInAggresivePack = WorkerInAggresivePack(user);

            Type.Set((int) WorkerType);
            // Busy when every slot is taken, e.g. BusyWorkersCount 2 with MaxCount 2 gives true,
            // while 1 of 2 gives false.
            AllWorkersAreBusy.Set(_wrapper.BusyWorkersCount == _wrapper.MaxCount);
            UserHasItems.Set(GetUserWorkerItems(user));
            // Activation needs a free slot and either an owned extra-worker item or a pack offer,
            // so a full wrapper always disables it regardless of items.
            CanActivate.Set(!AllWorkersAreBusy && (_itemInAggresivePack != null || UserHasItems));

            // Owned items take priority and show the use label; a pack offer alone shows the buy
            // label; with neither, the text is left unchanged.
            if (UserHasItems)
                SetBoostBtnText(true);
            else if (_itemInAggresivePack != null)
                SetBoostBtnText(false);
        }

        private bool GetUserWorkerItems(UserReadGuard user)
        {
            // True if the black market reports any item for at least one of the wrapper's
            // additional worker ids; an empty id list gives false.
            return _wrapper.AdditionalWorkerIds.Any(workerId => user.BlackMarket.HasItems(workerId));
        }

        private void SetBuilders(UserReadGuard user)
        {
            // The item chosen for the current worker type supplies both the displayed name and the
            // owned count shown beside it.
            var workerItem = GetAdditionalWorker(user);
            int itemsCount = user.BlackMarket.GetItemsCount(workerItem);
            AdditionalWorkerItemsCount.Set(itemsCount);
            // The icon index is the numeric WorkerType value, the same number that is pushed into
            // Type.
            WorkerIcon.Set((int) WorkerType);
            Name.Set(workerItem.Name);
        }

        private void SetBoostBtnText(bool useOrBuy)
        {
            BoostBtnText.SetLocalizedValue(useOrBuy ? "forms-blackMarket-items-buttonUse" : "forms-blackMarket-items-buttonBuy");
        }

        private void RefreshItemInfo(UserReadGuard user)
        {
            // Only the first inventory item marked in progress is shown; ItemInfo is wired so that
            // its close and boost actions both close this popup.
            var inProgressInventoryItem = user.Inventory.Items.FirstOrDefault(o => o.InProgress);
            if (inProgressInventoryItem != null)
                ItemInfo.Set(inProgressInventoryItem.Id, ClosePopup, OnBoostInventoryItem);

            HasItemInProgress.Set(inProgressInventoryItem != null);
        }

        /// <summary>
        /// Maps WorkerType to the user's matching worker collection and throws
        /// ArgumentOutOfRangeException for any other enum value.
        /// </summary>
        protected BaseWorkerWrapper GetWrapper(UserReadGuard user)
        {
            BaseWorkerWrapper result = null;
            switch (WorkerType)
            {
                case ConstructionWorkerHelper.WorkerTypes.BuildWorker:
                    result = user.Workers;
                    break;
                case ConstructionWorkerHelper.WorkerTypes.ResearchWorker:
                    result = user.Researchers;
                    break;
                case ConstructionWorkerHelper.WorkerTypes.DestroyWorker:
                    result = user.InventoryDestroyers;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Picks a localization key per worker type; unknown types throw rather than leaving the
        /// old title.
        /// </summary>
        protected override void SetTitleText(SceneObject so)
        {
            string titleKey;
            switch (WorkerType)
            {
                case ConstructionWorkerHelper.WorkerTypes.BuildWorker:
                    titleKey = "popups-buildingConstruction-title-buildWorker";
                    break;
                case ConstructionWorkerHelper.WorkerTypes.ResearchWorker:
                    titleKey = "popups-buildingConstruction-title-researchWorker";
                    break;
                case ConstructionWorkerHelper.WorkerTypes.DestroyWorker:
                    titleKey = "popups-buildingConstruction-title-destroyhWorker";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            Title.SetLocalizedValue(titleKey);
        }

        /// <summary>
        /// Build and destroy types delegate to helpers that choose between two keys from the
        /// current flags; only the research type sets a fixed key here.
        /// </summary>
        protected override void SetRecommendationText(SceneObject so, bool hasDisabledWorker)
        {
            string recommendationKey;
            switch (WorkerType)
            {
                case ConstructionWorkerHelper.WorkerTypes.BuildWorker:
                    SetRecommendationForBuilder();
                    return;
                case ConstructionWorkerHelper.WorkerTypes.ResearchWorker:
                    recommendationKey = "popups-buildingConstruction-popups-allResearchersAreBusy";
                    break;
                case ConstructionWorkerHelper.WorkerTypes.DestroyWorker:
                    SetRecommendationForDestroyer();
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            Recommendation.SetLocalizedValue(recommendationKey);
        }

        /// <summary>
        /// Selects the static list of additional worker item ids for the current type and lets
        /// ConstructionWorkerHelper choose the item from it for this user.
        /// </summary>
        BlackMarketItem GetAdditionalWorker(UserReadGuard user)
        {
            List<int> workersSorce;
            switch (WorkerType)
            {
                case ConstructionWorkerHelper.WorkerTypes.BuildWorker:
                    workersSorce = StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds;
                    break;
                case ConstructionWorkerHelper.WorkerTypes.ResearchWorker:
                    workersSorce = StaticData.Current.BlackMarketData.AdditionalReserchWorkersIds;
                    break;
                case ConstructionWorkerHelper.WorkerTypes.DestroyWorker:
                    workersSorce = StaticData.Current.BlackMarketData.AdditionalDestroyWorkersIds;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return ConstructionWorkerHelper.GetAdditionalWorker(user, workersSorce);
        }

        private void SetRecommendationForBuilder()
        {
            // Reads AllWorkersAreBusy and CanActivate as last set, so the busy message appears
            // only when every slot is full and activation is off.
            if (AllWorkersAreBusy && !CanActivate)
                Recommendation.SetLocalizedValue("popups-buildingConstruction-popups-allWorkersAreBusy");
            else
                Recommendation.SetLocalizedValue("popups-buildingConstruction-accelerateOrBuyWorker");
        }
        private void SetBuildersParams(UserReadGuard user)
        {
            // Rebuilds the Workers list from the helper's workers, creating a military item
            // context for each, with the user passed to each.
            Workers.GetSetter(ConstructionWorkerHelper.GetWorkers(user))
                .Set<MilitaryBuildingShopWorkerItemContext>(user);
        }

        private void SetRecommendationForDestroyer()
        {
            // When activation is off, the busy-destroyer message is formatted with the current
            // busy count from `_wrapper`.
            if (!CanActivate)
                Recommendation.SetLocalizedValue("popups-buildingConstruction-popups-allDestroyersAreBusy", _wrapper.BusyWorkersCount);
            else
                Recommendation.SetLocalizedValue("popups-buildingConstruction-accelerateDestroyer");
        }
        private int? WorkerInAggresivePack(UserReadGuard user)
        {
            // Looks up the first quest item that matches one of the wrapper's additional worker
            // ids; null when there is none.
            return user.Quests.GetFirstDepositIntersectionItem(_wrapper.AdditionalWorkerIds);
        }

        /// <summary>
        /// For alliance city technologies, the title comes from the state's technology type and the
        /// name from the given technology's type.
        /// </summary>
        protected override void SetTitleText(AllianceCityTechnology tech)
        {
            Title.Set(CurrentState.AllianceCityTechnologyType.Name);
            Name.Set(tech.Type.Name);
        }

        private void OnBoostInventoryItem()
        {
            ClosePopup();
        }

        public override void OnBuyWorker()
        {
            // The popup is closed first, and only then is the user read and an action taken.
            ClosePopup();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Build and research types always go straight to buying and using a worker.
                if (WorkerType != ConstructionWorkerHelper.WorkerTypes.DestroyWorker)
                {
                    ConstructionWorkerHelper.BuyAndUseWorker(
                        user,
                        new ConstructionWorkerHelper.State(WorkerType, true));
                }
                else if (!AllWorkersAreBusy.Value && AdditionalWorkerItemsCount.Value > 0)
                {
                    ConstructionWorkerHelper.BuyAndUseWorker(
                        user,
                        new ConstructionWorkerHelper.State(WorkerType, true));

                    // After the destroyer is activated, the powder command runs on the scene
                    // object currently referenced by the state.
                    new PowderInventoryItemCmd(CurrentState.CurrentSceneObjectRef.Get(user).Id).Execute();
                }
                else
                {
                    // Any other destroyer case opens the packs form with the pack item, which may
                    // be null, and returns to the previous form.
                    AppViewModel.Forms.Open(
                        FormType.AggressivePacksForm,
                        new AggressivePacksFormContext.State(
                            _itemInAggresivePack,
                            AppViewModel.Forms.OpenPrevious));
                }
                       
            }
        }

        public void GoToAggresivePack()
        {
            ClosePopup();
            // Without a pack item there is nothing to open, so the popup just closes.
            if (!_itemInAggresivePack.HasValue)
                return;
            // Unlike OnBuyWorker, no return callback is passed here.
            AppViewModel.Forms.Open(
                FormType.AggressivePacksForm,
                new AggressivePacksFormContext.State(_itemInAggresivePack.Value, null));
        }
    }
}
