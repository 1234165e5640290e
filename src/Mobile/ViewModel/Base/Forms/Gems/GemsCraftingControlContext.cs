/*
 * Manages the crafting tab, where two or more gems of one type and level are merged into a gem one
 * level higher. OnGemSelected asks GemsHelper for the matching gems, then either fills the before
 * and after views and enables crafting, or shows a message explaining why it can't. The craft
 * buttons run upgrade commands guarded by _craftingInProgress. The command's start callback sets
 * that flag and Clear resets it when the command finishes. Subclasses can override Clear and
 * OnGemSelected, and can reuse InsertGemsToSlots with crafting left disabled.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Gems.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Popups;

#endregion

namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
    public class GemsCraftingControlContext : SimpleContext
    {
        /// <summary>
        /// Gems matched by the last selection. The single craft command sends all of their ids.
        /// </summary>
        protected List<SceneObject> _gemsForCrafting;
        /// <summary>
        /// Blocks repeated craft clicks between a command starting and finishing.
        /// </summary>
        private bool _craftingInProgress;

        public readonly BoolProperty CraftingEnabled = new BoolProperty();
        public readonly BoolProperty GemsTypeAttack = new BoolProperty();
        public readonly StringProperty GemsTypeName = new StringProperty();
        public readonly StringProperty GemsTypeNamуResult = new StringProperty();
        public readonly Popups.ActivategemPopup.GemInfoContext GemToCraftInfo = new Popups.ActivategemPopup.GemInfoContext();
        public readonly Popups.ActivategemPopup.GemInfoContext ResultGemInfo = new Popups.ActivategemPopup.GemInfoContext();

        /// <summary>
        /// The in-progress flag is always reset. The views are cleared only when crafting was
        /// enabled, so a second call does nothing more.
        /// </summary>
        public virtual void Clear()
        {
            _craftingInProgress = false;
            if (!CraftingEnabled.Value)
            {
                return;
            }

            CraftingEnabled.Set(false);
            GemToCraftInfo.GemControl.Clear();
            ResultGemInfo.GemControl.Clear();
        }

        protected void OnButtonClearClick()
        {
            Clear();
        }

        protected void OnButtonCraftClick()
        {
            if (_craftingInProgress)
            {
                return;
            }

            if (CraftingEnabled)
            {
                // In this class CraftingEnabled is set only after a selection found at least two
                // gems, so _gemsForCrafting is filled by the time this runs.
                var command = new UpgradeGemCmd(_gemsForCrafting.Select(gem => gem.Id).ToArray());
                // Calling Clear on finish both empties the views and resets the in-progress flag
                // that the start callback set.
                command.IfStarting(cmd => { _craftingInProgress = true; })
                    .IfFinished(cmd => Clear())
                    .Execute();
            }
        }

        public virtual void OnGemSelected(long gemId, int gemTypeId, int gemLevel)
        {
            Clear();

            _gemsForCrafting = GemsHelper.GetGemIdsForCrafting(gemTypeId, gemLevel);
            // Fewer than two matching gems cannot be merged. Above level 5 the plain not-enough
            // message is shown. At level 5 or below the player is offered the black market
            // instead.
            if (_gemsForCrafting.Count < 2)
            {
                if (gemLevel > 5)
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-notEnoughGems1"),
                        DialogResult.Ok, true,
                        buttonColor: ButtonColor.Red);
                    return;
                }

                OpenPopupWithBlackMarketOpportunity();
            }
            else
            {
                InsertGemsToSlots(gemTypeId, gemLevel);
            }
        }

        protected void InsertGemsToSlots(int gemTypeId, int gemLevel, bool setCragtingEnabled = true)
        {
            // Requires at least one gem in _gemsForCrafting. Levels are one-based, so a level 3
            // gem reads its bonus from LevelInfos[2] and the result view shows level 4.
            var firstGem = _gemsForCrafting[0];
            var levelInfoType = firstGem.Type.GemInfo;

            var bonus = levelInfoType.LevelInfos[firstGem.Level - 1].Bonus;
            var nextLevel = gemLevel + 1;

            GemsTypeName.Set(string.Format("{0} {1}", firstGem.Type.Name, gemLevel));
            GemToCraftInfo.Set(firstGem.Type, gemLevel);
            ResultGemInfo.Set(firstGem.Type, nextLevel);
            GemsTypeNamуResult.Set(string.Format("{0} {1}", firstGem.Type.Name, nextLevel));
            // The attack flag follows the bonus of the current level, not the next one.
            GemsTypeAttack.Set(bonus.AttackBonus > 0);
            CraftingEnabled.Set(setCragtingEnabled);
        }

        protected static void OpenPopupWithBlackMarketOpportunity()
        {
            // Yes opens the black market on the gem chest category; Ok just closes the box.
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-notEnoughGems3"),
                DialogResult.Ok | DialogResult.Yes,
                true,
                result =>
                {
                    if (result == DialogResult.Yes)
                    {
                        AppViewModel.Forms.Open(FormType.BlackMarketForm,
                            new BlackMarketBaseContext.State(Categories.GemChests));
                    }
                },
                Localizer.Instance.Localize("popups-removeGem-buttonText-goToBlackMarket"),
                null,
                false,
                ButtonColor.Red);
        }

        /// <summary>
        /// Crafts everything at once through UpgradeAllGemsCmd without needing a selection, so
        /// CraftingEnabled is not checked and only the in-progress flag guards it.
        /// </summary>
        protected void OnCraftAllClick()
        {
            if (_craftingInProgress)
            {
                return;
            }

            var command = new UpgradeAllGemsCmd();
            command.IfStarting(cmd => { _craftingInProgress = true; })
                .IfFinished(cmd => Clear())
                .Execute();
        }
    }
}
