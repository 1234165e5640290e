/*
 * Confirmation popup for either upgrading an inventory artifact or powdering it into dust;
 * State.IsPowdering selects which. Set stores the item id, and Refresh reloads the item from the
 * user's inventory and fills every label, cost and time for the chosen action. OnAction runs
 * PowderInventoryItemCmd, or UpgradeInventoryItemCmd after a dust check, closing the popup as the
 * command starts. It then invokes OnActionFinished, except when the dust check fails. If the item
 * is not found, Refresh leaves all fields unchanged.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;

    class InventoryActionConfirmationPopupContext : PopupContextRefreshable<InventoryActionConfirmationPopupContext.State>
    {
        /// <summary>
        /// Item id copied from the state in Set. Refresh, CheckIfDustEnough and the commands all
        /// look the item up by this id.
        /// </summary>
        private long _artifactId;

        public readonly ContextList<InventoryItemBonusListItem> Bonuses = new ContextList<InventoryItemBonusListItem>();

        public readonly BoolProperty EffectType = new BoolProperty();
        public readonly BoolProperty IsPowdering = new BoolProperty();

        public readonly IntProperty RarenessIndex = new IntProperty();

        public readonly StringProperty ActionButtonText = new StringProperty();

        public readonly StringProperty TimeInfoText = new StringProperty();

        public readonly StringProperty ResultInfoText = new StringProperty();

        public readonly StringProperty UpgradeLevel = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty InventoryItem = new StringProperty();
        public readonly StringProperty FragmentsQuantity = new StringProperty();
        public readonly StringProperty PowderingTime = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rareness = new StringProperty();
        public readonly StringProperty EffectTitle = new StringProperty();
        public readonly StringProperty TierText = new StringProperty();

        /// <summary>
        /// ItemId names the item, and IsPowdering chooses dusting (true) or upgrading (false).
        /// OnActionFinished is optional; null is skipped.
        /// </summary>
        public class State
        {
            public long ItemId;
            public bool IsPowdering;
            public Action OnActionFinished;
        }

        protected override void Set()
        {
            base.Set();
            _artifactId = CurrentState.ItemId;
        }

        protected override void Refresh(UserReadGuard user)
        {
            var artifact = user.Inventory.GetInventoryItem(_artifactId);
            if (artifact == null)
            {
                return;
            }
            _artifactId = artifact.Id;
            // The second argument is true for upgrades, so the bonus list is built differently for
            // the two actions.
            Bonuses.Set(InventoryHelper.GetBonuses(artifact, !CurrentState.IsPowdering));

            InventoryItem.Set(artifact.TypeId);
            Name.Set(artifact.Type.Name);
            ActionButtonText.Set(Localizer.Instance.Localize(!CurrentState.IsPowdering
                ? "forms-formHero_inventoryControlDescription_upgrade"
                : "forms-formHero_inventoryControlDescription_dustIt"));
            TimeInfoText.Set(Localizer.Instance.Localize(!CurrentState.IsPowdering
                ? "forms-formHero_inventoryControlDescription_timeToUpgrade"
                : "forms-formHero_inventoryControlDescription_timeToDust"));
            ResultInfoText.Set(Localizer.Instance.Localize(!CurrentState.IsPowdering
                ? "forms-formHero_inventoryControlDescription-cost"
                : "forms-formHero_inventoryControlDescription_dustAfterSpraying"));
            Title.Set(Localizer.Instance.Localize(!CurrentState.IsPowdering
                ? "forms-formHero_inventoryControlDescription_upgradeItTitle"
                : "forms-formHero_inventoryControlDescription_dustItTitle"));

            IsPowdering.Set(CurrentState.IsPowdering);
            // Upgrades show the next level, e.g. an item at level 3 shows "+4". Powdering shows an
            // empty string.
            UpgradeLevel.Set(CurrentState.IsPowdering ? string.Empty :
                string.Format("+{0}", artifact.Level + 1));

            if (CurrentState.IsPowdering)
            {
                // Dust gained from powdering is rounded down for display, e.g. 12.7 shows as 12.
                FragmentsQuantity.Set(Math.Floor(user.Inventory.GetPowderDustAmount(artifact)));

                // While the artifact powdering quest exists and is not completed, a fixed 10
                // seconds is shown instead of the real dusting time.
                var quest = user.Quests.GetStateByPrototype(FluentQuestId.PowderArtifact);
                bool show = quest != null &&
                            !(quest.StateId == QuestStateId.Completed);
                // The real dusting time comes from ConstructionData as ticks and is converted with
                // TimeSpan.FromTicks.
                var destructionTicks = user.ConstructionData.GetDestructionTicks(artifact, null);
                PowderingTime.Set(!show
                    ? FormatHelper.GetDateTimeString(TimeSpan.FromTicks(destructionTicks))
                    : FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(10)));
            }
            else
            {
                // The upgrade price is read from the level info at Level + 2. For the level 3 item
                // above (label "+4"), the dust price comes from level info 5. CheckIfDustEnough
                // uses the same index, so the shown price and the check agree.
                var nextArtifact = artifact.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(artifact.Level + 2);
                FragmentsQuantity.Set(nextArtifact.DustPrice);
                PowderingTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(artifact.SaleableInfo.ConstructionSeconds)));
            }

            // An item counts as an attack item only when its base attack bonus is above zero. That
            // flag drives both EffectType and the effect title.
            var hasAttack = artifact.InventoryItemInfo.BaseAttackBonus > 0;
            
            EffectType.Set(hasAttack);
            EffectTitle.Set(InventoryHelper.GetEffectTitle(hasAttack));
            RarenessIndex.Set((int)artifact.Type.InventoryItemInfo.Rareness);
            TierText.Set(InventoryHelper.GetTierTypeText(artifact.Type.InventoryItemInfo.RequiredTier));
            Rareness.Set(InventoryHelper.GetRarenessText(artifact.Type.InventoryItemInfo.Rareness));
        }

        /// <summary>
        /// Re-reads the item and the current dust under a fresh user read. It compares them against
        /// the same Level + 2 price that Refresh displays; having exactly the price is enough.
        /// </summary>
        private bool CheckIfDustEnough()
        {
            using (var user = AppModel.ReadUser())
            {
                var artifact = user.Inventory.GetInventoryItem(_artifactId);
                var currentDust = user.Inventory.DustAmount;
                var nextArtifact = artifact.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(artifact.Level + 2);
                bool dustEnough = currentDust >= nextArtifact.DustPrice;
                return dustEnough;
            }
        }

        public void OnClose()
        {
            Close(false);
        }

        /// <summary>
        /// Both commands close the popup in IfStarting, so it closes when the command begins rather
        /// than when it finishes.
        /// </summary>
        public void OnAction()
        {
            if (CurrentState.IsPowdering)
            {
                new PowderInventoryItemCmd(_artifactId)
                    .IfStarting(cmd => Close(false))
                    .Execute();
            }
            else
            {
                if (!CheckIfDustEnough())
                {
                    // With too little dust, a red OK message box is shown and the popup closes.
                    // OnActionFinished is not called on this path.
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_canNotUpgrade"),
                        DialogResult.Ok, buttonColor: ButtonColor.Red);
                    Close(false);
                    return;
                    
                }

                new UpgradeInventoryItemCmd(_artifactId)
                    .IfStarting(cmd => Close(false))
                    .Execute();
            }
            // Runs right after the command is executed, for both powdering and upgrading.
            if (CurrentState.OnActionFinished != null)
            {
                CurrentState.OnActionFinished();
            }
        }
    }
}
