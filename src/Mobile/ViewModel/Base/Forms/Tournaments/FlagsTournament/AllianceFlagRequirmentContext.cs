/*
 * Fills the requirement panel of a flag tournament. The panel shows whether the alliance's own
 * flag for this tournament is at home, the localized keeping bonus text, the flag weight category
 * for the alliance's league and the defense buff count from settings. Set changes nothing unless
 * the user has an alliance city with an id, the quest has a tournament completion, and the
 * location note is a city with flags. OnClick opens the alliance city info form when the flag is
 * home; otherwise it calls the stored callback with 1.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class AllianceFlagRequirmentContext : SimpleContext
    {
        private bool _isFlagPresentInCastle;
        private Action<int> _callback;
        public readonly StringProperty BonusPercentText = new StringProperty();
        public readonly IntProperty FlagWeightCategoryId = new IntProperty();
        public readonly IntProperty DefenseItemAmount = new IntProperty();
        public readonly BoolProperty IsFlagPresentInCastle = new BoolProperty();

        public void Set(UserReadGuard user, QuestState questState, LocationNote locationNote, Action<int> callback)
        {
            // Each early return leaves the properties with their previous values.
            if (!user.Alliance.HasAlliance || !user.Alliance.City.HasAllianceCity || !user.Alliance.City.Id.HasValue)
                return;
            var tournament = user.Quests.GetCompletionByTournament(questState);
            if (tournament == null)
                return;
            if (locationNote == null || !locationNote.IsCity || locationNote.CityInfo.TournamentFlags == null)
                return;

            _callback = callback;
            // The flag counts as home when no flag location of the user's city belongs to this
            // prototype. A null or empty location list also counts as home.
            _isFlagPresentInCastle = CheckIsOwnFlagInCity(user, questState);
            BonusPercentText.Set(GetBonusPercentText(_isFlagPresentInCastle));
            IsFlagPresentInCastle.Set(_isFlagPresentInCastle);
            // The tournament league is reduced by one to give the zero-based index that
            // GetOwnAllianceFlagCategoryId expects.
            FlagWeightCategoryId.Set(GetOwnAllianceFlagCategoryId(user, tournament.AllianceLeague - 1));
            DefenseItemAmount.Set(AppModel.Settings.Features.AllianceCityFlag.KeepingOwnFlagBonuses.BuffsCount);
        }

        private static bool CheckIsOwnFlagInCity(UserReadGuard user, QuestState questState)
        {
            return EnumerableUtility.IsNullOrEmpty(user.Alliance.City.TournamentFlagsLocations) ||
                   user.Alliance.City.TournamentFlagsLocations.All(f => f.TournamentId != questState.PrototypeId);
        }

        /// <summary>
        /// Picks the configured weight for the league, clamped to the last entry, and returns that
        /// weight's position among the alliance's unique flag weights. The result is 0 when either
        /// list is missing or the weight is absent. Example: settings [10,20,30] with leagueId 5
        /// give index 2, so the weight is 30; unique weights [10,30] then give 1.
        /// </summary>
        public static int GetOwnAllianceFlagCategoryId(UserReadGuard user, int leagueId)
        {
            var flagsWeights = AppModel.Settings.Features.AllianceCityFlag.AllianceFlagsWeights;
            if (flagsWeights == null)
                return 0;
            var flagWeights = user.Alliance.Tactics.GetUniqueAllianceFlagWeights();
            if (flagWeights == null)
                return 0;
            var index = leagueId < flagsWeights.Length ? leagueId : flagsWeights.Length - 1;
            var pointsWeight = flagsWeights[index];
            return flagWeights.Contains(pointsWeight) ? flagWeights.IndexOf(pointsWeight) : 0;
        }

        private static string GetBonusPercentText(bool isFlagPresentInCastle)
        {
            var key = isFlagPresentInCastle ? "forms-tournament-bonusForflagInCastle" : "forms-tournament-bonusForFlagOutOfCastle";
            // The configured bonus percent is passed to the localized string, whose key depends on
            // whether the flag is home.
            return Localizer.Instance.Localize(key, AppModel.Settings.Features.AllianceCityFlag.OwnFlagKeepingBonusPercent);
        }

        public void OnClick()
        {
            if (_isFlagPresentInCastle)
            {
                // The trial flag is read under a guard that is released before any dialog opens.
                var userIsTrial = false;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    userIsTrial = user.Alliance.HasAlliance && user.Alliance.UserIsTrial;
                }

                if (userIsTrial)
                {
                    // Trial members get a message instead of the city form.
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassy-goToAllianceCity-userIsTrial"), DialogResult.Ok, true,
                                                        null, null, null, false, ButtonColor.Red);
                }
                else
                {
                    AppViewModel.Forms.Open(FormType.AllianceCityInfoForm,
                                            new AllianceCityInfoContext.State(AllianceCityInfoContext.Tab.Info));
                }
            }
            else if (_callback != null)
                _callback(1);
        }
    }
}
