/*
 * Shows the feature unlocked at a given player level, taken from static level-opening data.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class OpenedFeaturePopupContext : PopupContext<OpenedFeaturePopupContext.State>
    {
        public class State
        {
            public int PlayerLevel;
        }

        #region api

        public readonly BoolProperty AllowClose = new BoolProperty(false);
        public readonly PlayerLevelInfoDetailsItemContext UnlockedFeature = new PlayerLevelInfoDetailsItemContext();

        #endregion

        #region internal

        protected override void Set()
        {
            using (var user = Core.Model.AppModel.ReadUser())
            {
                // First throws if no entry has this level with ShowInOpenedFeaturePopup set; if
                // several match, only the earliest in the static list is shown.
                UnlockedFeature.Set(user, StaticData.Current.OpeningByUserLevelTypes.First(
                    t => t.ByUserLevel == CurrentState.PlayerLevel && t.ShowInOpenedFeaturePopup));
            }
        }

        #endregion
    }
}
