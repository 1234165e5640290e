/*
 * Drives one gem slot of the activation view. On each refresh of the user it works out whether the
 * slot is locked and which active gem, if any, sits in it. It exposes that through bindable
 * properties and the nested gem info context. A click then acts on that state: it opens the
 * extraction popup for an inserted gem, or a purchase popup for slot activator items on a locked
 * slot. The owner must set Id before a refresh, since both the lock test and the gem lookup match
 * against it.
 */
#region

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Popups;

#endregion

namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
    using System.Linq;

    public class GemSlotContext : RefreshableContext
    {
        /// <summary>
        /// Gem found by the last Refresh. OnClick hands it to the extraction popup, so it only
        /// means something while GemInserted is true.
        /// </summary>
        private SceneObject _activeGem;

        public readonly BoolProperty Light = new BoolProperty();
        public readonly BoolProperty SlotLocked = new BoolProperty();
        public readonly BoolProperty GemInserted = new BoolProperty();
        public readonly Popups.ActivategemPopup.GemInfoContext GemInfo = new Popups.ActivategemPopup.GemInfoContext();

        #region GemSlot 

        public int Id { get; set; }
       
        #endregion

        /// <summary>
        /// Refresh runs again whenever the user's gem data signals a change.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Gem.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // When the list of activated slot ids is present, it alone decides the lock. Otherwise
            // the active gem count is compared with Id, whose base depends on the feature setting.
            // With ActiveGemsCount 2 and zero-based ids, 0 and 1 are open and 2 is locked. With
            // one-based ids, 1 and 2 are open and 3 is locked.
            if (user.Gem.ActivatedSlots != null)
            {
                SlotLocked.Set(!user.Gem.ActivatedSlots.Contains(Id));
            }
            else if (AppModel.Settings.Features.IsGemSlotsFixEnabled)
            {
                SlotLocked.Set(Id > user.Gem.ActiveGemsCount - 1);
            }
            else
            {
                SlotLocked.Set(Id > user.Gem.ActiveGemsCount);
            }

            // When no gem sits in this slot, the gem view and the inserted flag are reset and only
            // the lock state remains.
            _activeGem = GetActiveGem(user, Id);
            if (_activeGem == null)
            {
                Clear();
                return;
            }

            GemInserted.Set(_activeGem != null);

            // A gem whose type has no affected types keeps GemInserted set but leaves GemInfo as
            // it was.
            if (_activeGem.Type == null || _activeGem.Type.GemInfo == null ||
                _activeGem.Type.GemInfo.AffectedTypes == null || _activeGem.Type.GemInfo.AffectedTypes.Count == 0)
            {
                return;
            }

            GemInfo.Set(_activeGem.Type, _activeGem.Level, true);
        }

        private static SceneObject GetActiveGem(UserReadGuard user, int slotId)
        {
            var gems = user.Gem.ActiveGems;
            if (gems == null)
            {
                return null;
            }

            foreach (var gem in gems)
            {
                // Returns the first active gem whose slot id matches, so any later gem with the
                // same slot id is ignored.
                if (gem.GemInfo.SlotId == slotId)
                {
                    return gem;
                }
            }

            return null;
        }

        public void Clear()
        {
            GemInfo.GemControl.Clear();
            GemInserted.Set(false);
        }

        /// <summary>
        /// An inserted gem takes priority over the lock check. Clicking an open, empty slot does
        /// nothing here.
        /// </summary>
        protected void OnClick()
        {
            if (GemInserted)
            {
                AppViewModel.Popups.Open(PopupType.ExtractGemPopup, new ExtractGemPopupContext.State
                {
                    Gem = _activeGem
                });

                return;
            }
            
            if (SlotLocked)
            {
                using (var userReadGuard = AppModel.ReadUser())
                {
                    // Offers only black market items of the slot activator type. Each item is
                    // paired with an action that runs BuyGemSlotCmd for this slot's Id.
                    AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, new Popups.BuyAndUseItemPopup.BuyAndUseItemContext.CastomState
                    {
                        Items = BlackMarketItemsProvider.GetGemRemovalItems(userReadGuard, BlackMarketItemsProvider.State.AllItems)
                            .Where(p => p.Item.ItemTypeId == BlackMarketItemTypeId.SlotActivatorItems)
                            .Select(p => new System.Collections.Generic.KeyValuePair<BlackMarketItemBaseContext.Parameters, System.Action>(p, () =>
                            {
                                new Core.Model.Gameplay.Gems.Commands.BuyGemSlotCmd(Id).Execute();
                            })),

                        Header = Localizer.Instance.Localize("popups-gems-unlockSlotPopup-title"),
                        Description = Localizer.Instance.Localize("popups-gems-unlockSlotPopup-articleAttention-keyExist"),
                    });
                }
            }
        }
    }
}
