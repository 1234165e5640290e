/*
 * Fills the level-up popup with the prize for the levels gained and the features opened at the new
 * level. After closing, it may chain a clan introduction popup or an opened-feature popup.
 * SetWithUser must run before ClosePopup, because ClosePopup reads the feature array it stores.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryLevelUpContext : LevelUpContext
    {
        /// <summary>
        /// Starts false; nothing shown here changes it.
        /// </summary>
        public readonly BoolProperty AllowClose = new BoolProperty(false);

        /// <summary>
        /// All features opened at the new level, kept in full because ClosePopup filters them by a
        /// different flag than the displayed list.
        /// </summary>
        private OpenedFeature[] _openedFeatures;
        public readonly ContextList<PlayerLevelInfoDetailsItemContext> OpenedFeatures =new ContextList<PlayerLevelInfoDetailsItemContext>(); 

        protected override void SetWithUser(UserReadGuard user)
        {
            // Requests the prize from the level after the old one up to the new one, e.g. old
            // level 4 and new level 6 give arguments 5 and 6.
            var prize = StaticData.Current.UserLevelData.GetPrize(CurrentState.OldLevel + 1, CurrentState.NewLevel);

            Gifts
                .Set(
                    user,
                    TrophiesHelper.GetTrophyItemContexts(user, prize, new TrophiesHelper.MakerParams {ValueFormatRequired = true }));

            // Selects features whose unlock level equals the new level exactly; levels skipped in
            // between are not included.
            _openedFeatures = StaticData.Current.OpeningByUserLevelTypes
                    .Where(t => t.ByUserLevel == _newLevel)
                    .ToArray();

            OpenedFeatures
                .Set(user, _openedFeatures.Where(of => of.ShowInLevelUpPopup));
        }


        public override void ClosePopup()
        {
            base.ClosePopup();

            // The chained popup is skipped when no feature at this level wants the opened-feature
            // popup, including when none opened at all.
            if (_openedFeatures.Length == 0 || !_openedFeatures.Any(f => f.ShowInOpenedFeaturePopup))
                return;

            // A listed feature for the consulate opens the clan introduction instead of
            // the opened-feature popup.
            if (OpenedFeatures.List.Any(f => f.SceneObjectTypId == BuildingTypeId.BuildingIdConsulate))
            {
                AppViewModel.Popups.Open(
                    PopupType.IntroductionClanPopup,
                    null);
                return;
            }

            // The opened-feature popup is told the new level so it can show that level's features.
            AppViewModel.Popups.Open(
                PopupType.OpenedFeaturePopup,
                new OpenedFeaturePopupContext.State {PlayerLevel = _newLevel});
        }
    }
}
