/*
 * Holds the three gem slots of the activation tab and decides where a gem picked from storage
 * goes. OnEnabled numbers the slots and OnDisabled clears them. OnGemSelected reads the
 * GemInserted and SlotLocked values that the slots computed in their own refreshes. A pick then
 * does one of three things: it shows the gem's bonuses when no slot can take it, refuses a second
 * gem of a type that is already active, or opens the activation popup for the first free slot.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
    public class GemsActivationControlContext : SimpleContext
    {
        public readonly GemSlotContext GemSlot1 = new GemSlotContext();
        public readonly GemSlotContext GemSlot2 = new GemSlotContext();
        public readonly GemSlotContext GemSlot3 = new GemSlotContext();

        protected override void OnEnabled()
        {
            // Slot ids are zero-based when the feature setting is on and one-based otherwise,
            // matching the lock test in GemSlotContext.Refresh.
            if (AppModel.Settings.Features.IsGemSlotsFixEnabled)
            {
                GemSlot1.Id = 0;
                GemSlot2.Id = 1;
                GemSlot3.Id = 2;
            }
            else
            {
                GemSlot1.Id = 1;
                GemSlot2.Id = 2;
                GemSlot3.Id = 3;
            }
        }

        /// <summary>
        /// Clearing on disable resets each slot's gem view and inserted flag.
        /// </summary>
        protected override void OnDisabled()
        {
            GemSlot1.Clear();
            GemSlot2.Clear();
            GemSlot3.Clear();
        }

        public void OnGemSelected(long gemId, int gemTypeId, int gemLevel)
        {
            // Reached only when every slot is filled or locked. The gem's type and level are then
            // shown in the bonuses alert instead of the gem being activated.
            if (GemSlot1.GemInserted.Value || GemSlot1.SlotLocked.Value)
            {
                if (GemSlot2.GemInserted.Value || GemSlot2.SlotLocked.Value)
                {
                    if (GemSlot3.GemInserted.Value || GemSlot3.SlotLocked.Value)
                    {
                        var gemType = StaticData.GetObjectType(gemTypeId);

                        AppViewModel.Alerts.Open(PopupType.GemBonusesPopup, new GemBonusesPopupContext.State
                        {
                            GemType = gemType,
                            GemLevel = gemLevel,
                        });
                        return;
                    }
                }
            }

            List<SceneObject> activeGems;
            using (var userReadGuard = AppModel.ReadUser())
            {
                activeGems = userReadGuard.Gem.ActiveGems;
            }

            // Matching is by type id, not by gem id, so any gem whose type is already active is
            // refused, whatever its level.
            if (activeGems != null)
            {
                var activeGem = activeGems.FirstOrDefault(so => so.TypeId == gemTypeId);
                if (activeGem != null)
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        string.Format(Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-similarGemAlreadyActivated")),
                        DialogResult.Ok, true,
                        buttonColor: ButtonColor.Red);
                    return;
                }
            }

            // Slots are tried in the order 1, 2, 3. The popup receives the Id of the first slot
            // that is neither filled nor locked; if none qualifies, nothing opens.
            if (!GemSlot1.GemInserted.Value && !GemSlot1.SlotLocked.Value)
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State
                {
                    GemId = gemId, SlotId = GemSlot1.Id
                });
            }
            else if (!GemSlot2.GemInserted.Value && !GemSlot2.SlotLocked.Value)
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State
                {
                    GemId = gemId, SlotId = GemSlot2.Id
                });
            }
            else if (!GemSlot3.GemInserted.Value && !GemSlot3.SlotLocked.Value)
            {
                AppViewModel.Popups.Open(PopupType.ActivateGemPopup, new ActivateGemPopupContext.State
                {
                    GemId = gemId, SlotId = GemSlot3.Id
                });
            }
        }
    }
}
