/*
 * Backs one row of the flags list: an alliance city with its flag category, points weight, earned
 * points, captured flags and a cooloff countdown, plus a return-flag action. Set computes the
 * category and the cost either from the league or from explicit points. Only when the notes are
 * complete does it store the ids for the return command and subscribe to normalized ticks that
 * update the cooloff text. OnReturnFlagClick asks for confirmation before ReturnFlag sends the
 * command.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class AllianceFlagsItemContext : RefreshableContext, ISettableContext2<AllianceFlagsItemContext.Params>
    {
        /// <summary>
        /// Row input. LeagueId is one-based, since both users below subtract one. Points, when
        /// given, replaces the category weight. IsEmpty marks a placeholder row.
        /// </summary>
        public class Params
        {
            public AllianceNote AllianceNote;
            public LocationNote AllianceCity;
            public int TournamentId;
            public int? LeagueId;
            public int? Points;
            public bool IsFistInList;
            public bool IsOwnFlag;
            public bool IsEmpty;
        }

        public readonly AllianceCityItemContext AllianceCityInfo = new AllianceCityItemContext();
        public readonly ContextList<FlagPointsWeightItemContext> CapturedFlagsList = new ContextList<FlagPointsWeightItemContext>();
        /// <summary>
        /// These ids are stored only by a Set whose data is complete; until then they keep their
        /// defaults.
        /// </summary>
        private int _prototypeId;
        private long _ownCityId;
        private long _flagOwnerCityId;
        private long? _idAllianceCity;
        public readonly StringProperty EarnedPointsValue = new StringProperty();
        public readonly StringProperty FlagPointsWeight = new StringProperty();
        public readonly IntProperty LeagueId = new IntProperty();
        public readonly StringProperty CooloffTime = new StringProperty();
        public readonly BoolProperty IsFistInList = new BoolProperty();
        public readonly BoolProperty IsOwnFlag = new BoolProperty();
        public readonly BoolProperty IsOwnFlagStolen = new BoolProperty();
        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsAllianceNoteLoaded = new BoolProperty();

        public void Set(UserReadGuard user, Params data)
        {
            IsFistInList.Set(data.IsFistInList);
            IsEmpty.Set(data.IsEmpty);
            // A placeholder row sets only its flags; the other properties keep earlier values.
            if (data.IsEmpty)
            {
                IsAllianceNoteLoaded.Set(false);
                return;
            }
            // Incomplete data still shows the points, but it skips city info, captured flags and
            // the cooloff subscription.
            var isError = data.AllianceCity == null || data.AllianceNote == null || !data.AllianceNote.AllianceCityId.HasValue ||
                          !data.AllianceCity.IsCity || data.AllianceCity.CityInfo == null || !user.Alliance.City.Id.HasValue;
            var leagueId = data.LeagueId;
            // Without an explicit league, the league is read from the city info for this
            // tournament.
            if (!leagueId.HasValue && data.AllianceCity != null && data.AllianceCity.CityInfo != null)
                leagueId = data.AllianceCity.CityInfo.GetLeagueByTournamentId(data.TournamentId);

            // Example: leagueId 3 gives category GetFlagCategoryByLeagueId(2). With no league and
            // Points 150 it gives GetFlagCategoryByPoints(150). With neither it gives 0.
            var category = GetFlagCategory(user, leagueId, data.Points);
            var pointsCost = data.Points ?? user.Alliance.Tactics.GetFlagPointsWeightByCategoryId(category);
            var earnedPoints = GetEarnedPoints(user, leagueId, data.AllianceNote, data.AllianceCity, data.TournamentId);
            EarnedPointsValue.Set(FormatHelper.FormatNumber(earnedPoints, 1000));
            FlagPointsWeight.Set(pointsCost);
            LeagueId.Set(category);
            IsOwnFlag.Set(data.IsOwnFlag);
            IsAllianceNoteLoaded.Set(!isError);

            if (isError)
                return;

            _idAllianceCity = data.AllianceCity.Id;
            _prototypeId = data.TournamentId;
            _ownCityId = user.Alliance.City.Id.Value;
            _flagOwnerCityId = data.AllianceNote.AllianceCityId.Value;

            AllianceCityInfo.Set(user, data.AllianceNote);
            CapturedFlagsList.Set(TournamentHelper.GetCapturedFlagsPointsParams(user, data.AllianceCity, data.TournamentId, category, pointsCost));
            // The own flag counts as stolen when the row's alliance note is not the user's
            // alliance.
            IsOwnFlagStolen.Set(data.IsOwnFlag && data.AllianceNote.Id != user.Alliance.UserAllianceId);
            // Resubscribing starts the per-tick cooloff updates for the newly stored city.
            MarkAsDirtyAndResubscribe();
        }

        private static int GetFlagCategory(UserReadGuard user, int? leagueId, double? points)
        {
            if (!leagueId.HasValue)
                return !points.HasValue ? 0 : user.Alliance.Tactics.GetFlagCategoryByPoints((int)points.Value);
            // leagueId is non-null here; the decrement turns the one-based league into the
            // zero-based id.
            if (leagueId.HasValue)
                --leagueId;
            return user.Alliance.Tactics.GetFlagCategoryByLeagueId(leagueId.Value);
        }

        private static double GetEarnedPoints(UserReadGuard user, int? leagueId, AllianceNote allianceNote, LocationNote locationNote, int tournamentId)
        {
            // The user's own alliance uses its own tournament tally. Others are computed from the
            // city note with a zero-based league, and a missing league gives 0.
            if (allianceNote != null && allianceNote.Id == user.Alliance.UserAllianceId && user.Alliance.UserAllianceId.HasValue)
                return user.Alliance.Tactics.GetOwnTournamentPoints(user, tournamentId);
            return leagueId.HasValue ? user.Alliance.Tactics.GetTournamentPoints(locationNote, leagueId.Value - 1) : 0;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // RefreshOnNormalized runs on every normalized tick until the subscription is
            // disabled.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // There is no city id until a Set has completed without error.
            if (!_idAllianceCity.HasValue)
                return;
            var locationNote = AppModel.LocationNotes[_idAllianceCity.Value];
            if (locationNote == null)
                return;
            var cooloff = user.Alliance.Tactics.GetCooloffExpiration(locationNote);
            // Once no cooloff remains, ticks stop, but the text is still set from the null value.
            if (!cooloff.HasValue)
                Subscriber.DisableOnNormalized();
            CooloffTime.Set(TournamentHelper.GetCooloffExpirationText(cooloff));
        }

        private void ReturnFlag()
        {
            // Uses the prototype and city ids saved by the last complete Set.
            var cmd = new Core.Model.Gameplay.Alliances.Tactics.Commands.ReturnAllianceFlagToOwnerCmd(_prototypeId, _ownCityId, _flagOwnerCityId);
            cmd.IfStarting(cmd1 => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked); }).
                IfFinished(cmd2 => { AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked); }).IfOk(
                    cmd3 => { AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-flagsTournament-flagsTab-returnFlag-infoMessage"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red); }).
                Execute();
        }

        public void OnReturnFlagClick()
        {
            // Yes/No confirmation; only Yes sends the return command.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-flagsTournament-flagsTab-returnFlag-alertMessage"),
                                                DialogResult.Yes | DialogResult.No, false, result => {
                                                                                                    if (result == DialogResult.Yes)
                                                                                                        ReturnFlag();
                                                                                                }, null, null, false, ButtonColor.Red);
        }
    }
}
