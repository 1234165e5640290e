using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Mobile.ViewModel.Base.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The hero's screens that their openers open with a state.
    /// </summary>
    public sealed class HeroScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                yield return new ScreenOpening { Screen = PopupType.InventoryKeyBuyingPopup, State = Key };
                // The gem workshop's stored gem when no slot is free (GemsActivationControlContext).
                yield return new ScreenOpening
                {
                    Screen = PopupType.GemBonusesPopup, Manager = () => AppViewModel.Alerts,
                    State = () => new GemBonusesPopupContext.State { GemType = StaticData.GetObjectType(301), GemLevel = 1 }
                };
                // A stored gem for a free slot (GemsActivationControlContext).
                yield return new ScreenOpening { Screen = PopupType.ActivateGemPopup, State = () => new ActivateGemPopupContext.State { GemId = 201, SlotId = 2 } };
                // An active gem's slot (GemSlotContext).
                yield return new ScreenOpening { Screen = PopupType.ExtractGemPopup, State = () => new ExtractGemPopupContext.State { Gem = ActiveGem() } };
                // The gems of an opened chest (TrophyItemRegularContext.OpenChest).
                yield return new ScreenOpening { Screen = PopupType.OpenGemChestPopup, State = () => new OpenGemChestPopupContext.State { Gems = StoredGems(), ChestsCount = 1 } };
                // A skill's cell in the skill tree (SkillsItemContext.OnOpenCallback).
                yield return new ScreenOpening { Screen = PopupType.SkillInfoPopup, State = () => StaticData.Current.SkillTreeData[0] };
                // The robot's abilities button (DragonHelpers.OpenSelectAbilitiesForm).
                yield return new ScreenOpening { Screen = FormType.DragonAbilitiesSelectForm, State = () => new DragonAbilitiesSelectContext.State { ResetSelection = true } };
                // An ability's cell in the abilities tree (DragonAbilitiesTreeItemContext).
                yield return new ScreenOpening { Screen = FormType.DragonAbilityInfoForm, State = () => new DragonAbilityInfoContext.State { TypeId = 801 } };
                // A gem above the laboratory's level (MilitaryGemsFormContext).
                yield return new ScreenOpening { Screen = PopupType.CraftLockedGemPopup, State = () => new CraftLockedGemPopupContext.State { GemId = 203 } };
            }
        }

        private static List<SceneObject> StoredGems()
        {
            using (var user = AppModel.ReadUser())
                return user.Gem.Gems.Take(2).ToList();
        }

        private static SceneObject ActiveGem()
        {
            using (var user = AppModel.ReadUser())
                return user.Gem.ActiveGems[0];
        }

        /// <summary>
        /// A chest's key (InventoryChestInfoContext.OnBuyKey).
        /// </summary>
        public static object Key()
        {
            return new InventoryKeyBuyingPopupContext.State { TypeId = (int)BlackMarketItemId.InventoryKeyUncommonTier1 };
        }
    }
}
