/*
 * Loads and lists one alliance city's flags for a single tournament prototype, first fetching from
 * the server any alliance and location notes that are not cached yet. Set records the prototype id
 * and whether the alliance is the user's own, then marks the context dirty. Each Refresh does one
 * of three things: it starts a load, it waits while a command is running, or it fills
 * CapturedFlagsList from GetAllianceFlagsItemParams, which subclasses override. A load has two
 * steps. First it requests alliance notes for the flag owners and the current holders, and on
 * success it requests location notes for their cities. Flags of the user's own alliance come from
 * the user's city data; flags of another alliance come from the cached location note of
 * AllianceCityId.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class AllianceCapturedFlagsBaseContext : RefreshableContext
    {
        /// <summary>
        /// Tournament prototype to show; while it is null, Refresh does nothing.
        /// </summary>
        protected int? ProtypeId;
        /// <summary>
        /// City whose cached location note supplies the flags when the alliance is not the user's
        /// own. Nothing in this class assigns it.
        /// </summary>
        protected long? AllianceCityId;
        private bool _isOwnAlliance;
        /// <summary>
        /// True from the start to the finish of either server command, so Refresh neither starts a
        /// second load nor rebuilds the list meanwhile.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set only once location notes have arrived or none were needed. OnEnabled clears it, so
        /// every enable fetches the notes again.
        /// </summary>
        private bool _isLoaded;
        public readonly ContextList<AllianceFlagsItemContext> CapturedFlagsList = new ContextList<AllianceFlagsItemContext>();

        public void Set(UserReadGuard user, int prorotypeId, long allianceId)
        {
            // An alliance id counts as the user's own only while the user actually belongs to an
            // alliance.
            _isOwnAlliance = user.Alliance.HasAlliance && allianceId == user.Alliance.Id;
            ProtypeId = prorotypeId;
            // The dirty mark makes Refresh run for the new prototype and ownership.
            MarkAsDirtyAndResubscribe();
        }

        protected override void OnEnabled()
        {
            _isLoaded = false;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Any change to the user's alliance city data triggers a refresh, which keeps
            // own-alliance flags current.
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // With nothing loaded and nothing running, Refresh starts the load. The success path
            // of the load marks the context dirty again, and the next Refresh, finding _isLoaded
            // set, builds the list.
            if (!ProtypeId.HasValue)
                return;
            if (!_isLoading && !_isLoaded)
                LoadAllianceNotes(user, ProtypeId.Value);
            if (_isLoading)
                return;
            // Items come from the subclass override; the base version returns null.
            CapturedFlagsList.Set(user, GetAllianceFlagsItemParams(user, ProtypeId.Value));
        }

        protected virtual System.Collections.Generic.IEnumerable<AllianceFlagsItemContext.Params> GetAllianceFlagsItemParams(UserReadGuard user, int prototypeId)
        {
            return null;
        }

        private void LoadAllianceNotes(UserReadGuard user, int prototypeId)
        {
            // Requests notes for the alliances that own each matching flag and for the alliances
            // currently holding them. For example, an own alliance with two flags of this
            // prototype, one of them located elsewhere, gives three ids. Duplicates are kept. For
            // another alliance, GetFlagsLocationsList returns null, so only owners are requested.
            var cmd = new Assets.Core.Model.Gameplay.Alliances.Notes.AllianceGetNotesCmd(GetAllianceIdList(GetFlagsList(user, prototypeId), GetFlagsLocationsList(user, prototypeId), prototypeId).ToList(), true);
            // Starting blocks the UI and Finished unblocks it. Success moves on to location notes.
            // Error only marks the context dirty, so the next Refresh, with neither flag set,
            // starts the load again.
            cmd.IfStarting(delegate() {
                                       AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                                       _isLoading = true;
                                   }).IfFinished(delegate() {
                                                             AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                                             _isLoading = false;
                                                         }).IfOk(delegate() { UpdateLocationNotes(prototypeId); }).IfError(delegate() { MarkAsDirty(); }).Execute();
        }

        private void UpdateLocationNotes(int prototypeId)
        {
            // The locals are declared outside the using block so that their values outlive the
            // guard.
            var flags = default(System.Collections.Generic.List<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag>);
            var flagsLocationList = default(System.Collections.Generic.List<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlagLocation>);
            // This method runs from the command's success callback, which passes no guard, so it
            // opens one.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // A null result from GetFlagsList becomes an empty list, so the id scan below
                // always has a sequence.
                flags = (GetFlagsList(user, prototypeId) ?? Enumerable.Empty<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag>()).ToList();
                // Takes the user's city flag locations whatever the alliance;
                // GetLocationNotesIdList filters them by prototype.
                flagsLocationList = user.Alliance.City.TournamentFlagsLocations;
            }
            var noteIds = GetLocationNotesIdList(flags, flagsLocationList, prototypeId).ToList();

            // With no city ids there is nothing to fetch, so the load counts as done at once and
            // the list is built on the next Refresh.
            if (EnumerableUtility.IsNullOrEmpty(noteIds))
            {
                _isLoaded = true;
                MarkAsDirty();
                return;
            }

            var cmd = new GetLocationNotesCmd(noteIds);
            cmd.IfStarting(delegate() {
                               AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                               _isLoading = true;
                           }).IfFinished(delegate() {
                                                     AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                                     _isLoading = false;
                                                 }).IfOk(delegate() {
                                                             // Loaded is set before the dirty mark, so the
                                                             // Refresh that follows builds the list instead of
                                                             // loading again.
                                                             _isLoaded = true;
                                                             MarkAsDirty();
                                                         }).Execute();
        }

        protected System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag> GetFlagsList(UserReadGuard user, int prototypeId)
        {
            return _isOwnAlliance ? GetOwnFlagsList(user, prototypeId) : GetLocationNoteFlagsList(prototypeId);
        }

        private static System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag> GetOwnFlagsList(UserReadGuard user, int prototypeId)
        {
            // Returns null if any level of the user's city data is missing; callers treat null as
            // no flags.
            if (user.Alliance.HasAlliance && user.Alliance.City != null && user.Alliance.City.TournamentFlags != null)
                return user.Alliance.City.TournamentFlags.Where(f => f.TournamentId == prototypeId);
            return null;
        }

        private System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag> GetLocationNoteFlagsList(int prototypeId)
        {
            // Returns null when no city id is set, no note is cached, the note is not a city, or
            // the city has no flags.
            if (!AllianceCityId.HasValue)
                return null;
            // The cache is read by the absolute id, so for example -42 and 42 read the same note.
            var locationNote = AppModel.LocationNotes[Math.Abs(AllianceCityId.Value)];
            if (locationNote == null || !locationNote.IsCity || locationNote.CityInfo.TournamentFlags == null)
                return null;
            return locationNote.CityInfo.TournamentFlags.Where(f => f.TournamentId == prototypeId);
        }

        private System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlagLocation> GetFlagsLocationsList(UserReadGuard user, int prototypeId)
        {
            // Flag locations are used only for the user's own alliance; any other case returns
            // null.
            if (!_isOwnAlliance || !user.Alliance.HasAlliance || user.Alliance.City == null || user.Alliance.City.TournamentFlagsLocations == null)
                return null;
            return user.Alliance.City.TournamentFlagsLocations.Where(f => f.TournamentId == prototypeId);
        }

        private static System.Collections.Generic.IEnumerable<long> GetAllianceIdList(System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag> flags, System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlagLocation> flagsLocationList, long prototypeId)
        {
            // Yields the owner alliance of each flag, then the alliance now holding each located
            // flag. The prototype filter is applied again here even when the input is already
            // filtered.
            if (flags != null)
                foreach (var flag in flags.Where(f => f.TournamentId == prototypeId))
                    yield return flag.OwnerAllianceId;

            if (flagsLocationList != null)
                foreach (var flag in flagsLocationList.Where(f => f.TournamentId == prototypeId))
                    yield return flag.CurrentLocationAllianceId;
        }

        /// <summary>
        /// Same order as GetAllianceIdList, but it yields city ids, which become the location note
        /// request.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<long> GetLocationNotesIdList(System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlag> flags, System.Collections.Generic.IEnumerable<Core.Model.Gameplay.Alliances.Cities.Data.Tournaments.AllianceCityFlagLocation> flagsLocationList, long prototypeId)
        {
            if (flags != null)
                foreach (var flag in flags.Where(f => f.TournamentId == prototypeId))
                    yield return flag.OwnerCityId;

            if (flagsLocationList != null)
                foreach (var flag in flagsLocationList.Where(f => f.TournamentId == prototypeId))
                    yield return flag.CurrentLocationCityId;
        }
    }
}
