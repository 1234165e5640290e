/*
 * Shows one emitter tower's stats from its location and the static tower data, and handles sending
 * resources, gold, antigen and upgrade requests. Set stores the location reference and marks the
 * context dirty, and Refresh then fills every bound property. Refresh also caches the tower id and
 * the per-sending upgrade cost in _id and _upgradeCost, which the send and upgrade handlers reuse.
 * At the end of each refresh, OnEmmiterInfoChanged lets the owning form update its title. The
 * action handlers run checks that show message boxes and stop early. They then issue
 * ContributeResourcesCmd, directly or through a confirmation popup, and mark the context dirty on
 * success.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Popups;


namespace Assets.Mobile.ViewModel.Base.Forms.Emitters
{
    public class EmitterInfoTabContext : RefreshableContext
    {
        public readonly IntProperty ImageIndex = new IntProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty InfluenceRadius = new StringProperty();
        public readonly StringProperty DefenceBonus = new StringProperty();
        public readonly FloatProperty UpgradesOccupancy = new FloatProperty();
        public readonly StringProperty AntigenCount = new StringProperty();
        public readonly FloatProperty AntigenOccupancy = new FloatProperty();
        public readonly StringProperty SentResourcesString = new StringProperty();
        public readonly StringProperty FullUpdatePriceDescription = new StringProperty();

        public readonly ResourcesContext UpgradeCost = new ResourcesContext();
        public readonly ResourcesContext FullUpgradeCost = new ResourcesContext();

        public readonly BoolProperty IsMaxLevel = new BoolProperty();
        public readonly BoolProperty ShowSendAntigenButton = new BoolProperty();
        /// <summary>
        /// Cost of a single sending, filled by Refresh only when the tower is below max level. It
        /// stays null until the first such refresh.
        /// </summary>
        Resources _upgradeCost = null;

        protected UserRef<Location> LocationRef;
        /// <summary>
        /// Id of the location last refreshed. Every ContributeResourcesCmd built here targets this
        /// id.
        /// </summary>
        long _id = 0;

        public event Action OnEmmiterInfoChanged;

        public void Set(UserRef<Location> locationRef)
        {
            // Null references and repeats of the current reference are ignored, so only a real
            // change triggers a rebuild.
            if (locationRef.IsNull || LocationRef == locationRef)
            {
                return;
            }
            LocationRef = locationRef;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Refreshes when locations change (tower stats) or when the alliance changes (rank,
            // which controls the antigen button).
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (LocationRef.IsNull)
            {
                ClearAllValues();
                return;
            }

            var location = LocationRef.Get(user);
            _id = location.Id;
            var data = location.GameData.TowerData;
            var staticData = StaticData.Current.TowerData;

            // Levels start at 1 while image indices start at 0, so level 3 shows image 2.
            ImageIndex.Set(data.Level - 1);
            Level.SetLocalizedValue("forms-techInfo-level", data.Level, staticData.MaximumTowerLevel);
            Description.SetLocalizedValue("forms-emitterInfo-description");

            var influenceRadius = LocationsHelper.GetTowerInfluenceRadius(data.Level);
            InfluenceRadius.SetLocalizedValue("forms-radar-rangeValue", influenceRadius);
            DefenceBonus.Set(string.Format("{0}%", LocationsHelper.GetTowerDefenceBonus(data.Level)));
            // A tower at level L upgrades with UpgradePrice[L-1], so max level is reached once L-1
            // equals the array length. For example, 4 prices make level 5 the maximum.
            IsMaxLevel.Set(data.Level - 1 == staticData.UpgradePrice.Length);
            
            var updateSendingsCount = AppModel.Settings.Features.Towers.UpdateSendingsCount;
            if (!IsMaxLevel)
            {
                FullUpdatePriceDescription.SetLocalizedValue("forms-emitterInfo-fullUpgradeCost", updateSendingsCount);
                // Splits the next level's price into UpdateSendingsCount equal sendings. For
                // example, money 1000 with 10 sendings gives 100 per sending. The price is cloned
                // before scaling, and the gold component is zeroed in the next step.
                _upgradeCost = Resources.Scale(staticData.UpgradePrice[data.Level - 1].Clone(), 1d/updateSendingsCount);
                _upgradeCost.GoldMoney = 0;
                UpgradeCost.Set(_upgradeCost);
                FullUpgradeCost.Set(user.Shop.GetTowerBoostUpgradePrice(location));
            }
            // Counts how many per-sending shares of money the tower already holds, rounded. For
            // example, 340 stored / 100 per sending = 3.4, which rounds to 3, giving "(3/10)" and
            // an occupancy of 0.3. At max level both values show as full.
            var howMuchTowerCanAccept = !IsMaxLevel ? (int) Math.Round(data.Resources.Money/_upgradeCost.Money) : updateSendingsCount;
            SentResourcesString.SetLocalizedValue("forms-emitterInfo-sentResources", string.Format("({0}/{1})", (!IsMaxLevel) ? howMuchTowerCanAccept : updateSendingsCount, updateSendingsCount));
            UpgradesOccupancy.Set(!IsMaxLevel ? ((float)howMuchTowerCanAccept / updateSendingsCount) : 1);

            AntigenCount.Set(string.Format("{0}[-]/{1}", data.Antigen, staticData.AntigenLimitByLevel[data.Level - 1]));
            // Ratio of stored antigen to the limit for the current level, e.g. 30 of 120 gives
            // 0.25. OnSendAntigen uses this value to detect an empty tower.
            AntigenOccupancy.Set((float)((float)data.Antigen / staticData.AntigenLimitByLevel[data.Level - 1]));

            // Only alliance leaders and deputies get the send-antigen button.
            ShowSendAntigenButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader || user.Alliance.UserRankId == AllianceMemberRankId.Deputy);
            // Raised after every successful refresh so listeners such as EmitterInfoContext can
            // react to new tower data.
            if (OnEmmiterInfoChanged != null)
            {
                OnEmmiterInfoChanged();
            }
        }

        /// <summary>
        /// Puts every bound value back to its empty default when there is no location. Virtual so
        /// subclasses can reset extra state.
        /// </summary>
        protected virtual void ClearAllValues()
        {
            ImageIndex.Set(0);
            Level.Set(string.Empty);
            Description.Set(string.Empty);
            InfluenceRadius.Set(string.Empty);
            DefenceBonus.Set(string.Empty);
            UpgradesOccupancy.Set(0);
            AntigenCount.Set(string.Empty);
            AntigenOccupancy.Set(0);
            SentResourcesString.Set(string.Empty);
            FullUpdatePriceDescription.Set(string.Empty);
            IsMaxLevel.Set(false);
            ShowSendAntigenButton.Set(false);
            UpgradeCost.Set(null);
            FullUpgradeCost.Set(null);
        }

        /// <summary>
        /// Returns true when no fortification upgrade is running at this location. Otherwise it
        /// shows a message and returns false.
        /// </summary>
        bool CheckForticationsInProgress(UserReadGuard user)
        {
            var location = LocationRef.Get(user);
            var isForticationUpgradingInProgress = user.Locations.IsAnyFortificationInProgress(location);
            
            if (!isForticationUpgradingInProgress)
            {
                return true;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-emitter-fortificationIsUpgrading"), DialogResult.Ok, true);
            return false;
        }

        bool CheckResourcesSendingsDayLimit(UserReadGuard user)
        {
            var limit = user.Alliance.GetTowerUpdateLimit();
            if (user.Alliance.TowerUpdatesToday >= limit)
            {
                // Players below level 50 get a message that includes both the limit and the level
                // threshold. Higher-level players get a message with the limit only.
                var isLowLevel = user.Experience.Level < 50;
                AppViewModel.Dialogs.OpenMessageBox(!isLowLevel ? Localizer.Instance.Localize("popups-emitter-highLevelDayLimit", limit) : Localizer.Instance.Localize("popups-emitter-lowLevelDayLimit", limit, 50), DialogResult.Ok, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the stored shares equal the sending count, using the same rounding as Refresh.
        /// At max level it always returns true.
        /// </summary>
        protected bool IsFullResources(UserReadGuard user)
        {
            var location = LocationRef.Get(user);
            var data = location.GameData.TowerData;
            var updateSendingsCount = AppModel.Settings.Features.Towers.UpdateSendingsCount;
            var howMuchTowerCanAccept = !IsMaxLevel ? (int)Math.Round(data.Resources.Money / _upgradeCost.Money) : updateSendingsCount;
            return updateSendingsCount == howMuchTowerCanAccept;
        }

        void ExecuteSendResources()
        {
            // Sends one per-sending share of resources. The command runs only when the user
            // confirms the purchase popup.
            var cmd = new ContributeResourcesCmd(_id, _upgradeCost, false);
            Action onOkCallback = cmd.BlockUi().IfOk(delegate() { MarkAsDirty(); }).Execute;
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(_upgradeCost, onOkCallback, Localizer.Instance.Localize("popup-purchaseConformation-emitterUpgradeDescription"), Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm")));
        }

        public void OnUpgrade()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckForticationsInProgress(user))
                {
                    return;
                }
            }
            // The upgrade request carries an empty resource set and the flag set to true, unlike
            // the resource-sending calls. The read guard is already disposed by the time the
            // command runs.
            var cmd = new ContributeResourcesCmd(_id, new Resources(), true);
            cmd.BlockUi().IfOk(delegate() { MarkAsDirty(); }).Execute();
        }

        public void OnSendResources()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckResourcesSendingsDayLimit(user))
                {
                    return;
                }
            }
            Action onOkCallback = ExecuteSendResources;

            // When a missing-resources popup opens, it takes over the flow and runs
            // ExecuteSendResources through its callback. Otherwise the normal purchase validation
            // handles the same callback.
            if (MiniBankHelper.TryOpenMissingResourcesPopup(_upgradeCost, null, 0, MissingResourcesMode.ResourcesPacksOffers, onOkCallback))
            {
                return;
            }

            var vaildationData = new MiniBankHelper.Params
            {
                Price = _upgradeCost,
                OnOkCallback = onOkCallback
            };

            MiniBankHelper.ValidatePurchase(vaildationData);
        }

        public void OnSendGoldMoney()
        {
            if (LocationRef.IsNull)
            {
                return;
            }
            
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var location = LocationRef.Get(user);
                // Uses the same shop boost price that Refresh shows in FullUpgradeCost.
                var resPrice = user.Shop.GetTowerBoostUpgradePrice(location);
                var cmd = new ContributeResourcesCmd(_id, resPrice, false);
                Action onOkCallback = cmd.BlockUi().IfOk(delegate() { MarkAsDirty(); }).Execute;
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(resPrice, onOkCallback));
            }
        }

        public void OnSendAntigen()
        {
            // A zero occupancy means the tower holds no antigen, so there is nothing to send.
            if (AntigenOccupancy == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok, true);
                return;
            }

            using (var user = AppModel.ReadUserOrUseCurrent()) 
            {
                var occupiedTowers = user.Alliance.Towers.OccupiedTowerIds;
                // Counts cached locations whose ids appear in the alliance's occupied tower list.
                // A null list is treated as no towers.
                var emitters = occupiedTowers == null ? null : user.Locations.CachedLocations.Where(location => occupiedTowers.Any(l => l == location.Id));
                // At least two occupied emitters are required before the send-antigen form opens.
                if (emitters == null || emitters.Count() < 2)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-notEnoughEmitters"), DialogResult.Ok, true);
                    return;
                }
            }

            AppViewModel.Forms.Open(FormType.SendAntigenForm, new SendAntigenContext.State {LocationRef = LocationRef});
        }
    }
}
