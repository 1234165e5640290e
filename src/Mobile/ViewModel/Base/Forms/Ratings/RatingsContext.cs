/*
 * Ratings form that switches between a personal tab and an alliances tab and keeps the chosen
 * ViewMode in the form state. TabIndex drives the switch: its change handler disables the previous
 * tab context, loads the newly chosen one and enables it. EnableChildren and DisableChildren act
 * only on that current tab. The handler is attached in OnEnabled and detached in OnDisabled.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay.Quests.Completions;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class RatingsContext : FormContext<RatingsContext.State>
    {
        #region Subtypes

        public class State
        {
            /// <summary>
            /// Kept across openings; its int value doubles as the tab index, because Refresh and
            /// the handler cast between the two.
            /// </summary>
            public ViewMode ViewMode = ViewMode.Default;
        }

        public enum ViewMode
        {
            Default,
            AllincesRatings
        } 

        #endregion

        /// <summary>
        /// The tab context now active, or null before the first switch; only this context is
        /// enabled or disabled along with the form.
        /// </summary>
        private IContext _currentTab;

        /// <summary>
        /// Cached in Refresh so the change handler, which takes no user, can pass it when loading
        /// the alliances tab.
        /// </summary>
        private bool _userHasAlliance;


        #region Properties

        public readonly BoolProperty ShowOwnDetailedRating = new BoolProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly StringProperty ClanSearchText = new StringProperty();
        public readonly PersonalRatingContext PersonalRatings = new PersonalRatingContext();
        public readonly AlliancesDataContext AlliancesData = new AlliancesDataContext();

        #endregion

        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms_RaitingForm_ratingTitle");
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Reports the ratings-open quest step before the saved view mode is restored.
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenRatings);

            _userHasAlliance = user.Alliance.HasAlliance;
            CheckEmptyState();

            var index = (int)CurrentState.ViewMode;
            // A differing index goes through TabIndex.Set, whose change subscription loads the
            // tab; an equal index of 0 calls the handler directly so the personal tab still loads,
            // while an equal non-zero index triggers no reload here.
            if (index != TabIndex)
            {
                TabIndex.Set(index);
            }
            else if (TabIndex.Value == 0)
            {
                TabIndexOnChange();
            }
        }

        private void TabIndexOnChange()
        {
            // Writes the tab back into the state first, so the mode survives reopening the form.
            CurrentState.ViewMode = (ViewMode)TabIndex.Value;

            if (_currentTab != null)
                _currentTab.Disable();

            switch (CurrentState.ViewMode)
            {
                case ViewMode.Default:
                    _currentTab = PersonalRatings;
                    // The personal tab is set again, its camera is reset and its ratings are
                    // reloaded on every switch to it.
                    PersonalRatings.Set();
                    PersonalRatings.ResetCameraPosition();
                    PersonalRatings.LoadRatings();
                    break;

                case ViewMode.AllincesRatings:
                    _currentTab = AlliancesData;
                    AlliancesData.LoadRatings(false, _userHasAlliance, true);
                    break;
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }
    }
}
