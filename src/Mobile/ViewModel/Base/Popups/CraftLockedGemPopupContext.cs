using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Shown when crafting a gem would give a level the gem lab does not allow yet: the gem that
    /// would come out, the lab level it needs, and a way to the lab.
    /// </summary>
    public class CraftLockedGemPopupContext : PopupContextRefreshable<CraftLockedGemPopupContext.State>
    {
        private const int GemLabTypeId = 151;

        public readonly GemInfoContext GemInfo = new GemInfoContext();
        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Gem.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var gem = user.Gem.Gems.FirstOrDefault(g => g.Id == CurrentState.GemId);
            // A gem that is gone keeps the previous texts.
            if (gem == null)
                return;

            // Crafting two gems gives one of the next level, and that is the level the lab must
            // allow.
            var craftedLevel = gem.Level + 1;
            var gemLab = user.Sector.GetBuildingByType(GemLabTypeId, 0);
            var labLevel = gemLab == null ? 0 : gemLab.Level;

            GemInfo.Set(gem.Type, craftedLevel, false);
            InfoText.Set(GemsHelper.GetActivationInfoText(false, GemsHelper.GetRequiredGemLabLevel(labLevel, craftedLevel)));
            ButtonText.Set(GemsHelper.GetButtonText(false));
        }

        /// <summary>
        /// Opens the gem lab on its Info tab, where the building can be upgraded.
        /// </summary>
        public void Click()
        {
            AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Info });
            ClosePopup();
        }

        public class State
        {
            public long GemId;
        }
    }
}
