/*
 * Holds the city part of a location note and answers tournament questions about it. It draws on
 * the city's tournament flags and its map from tournament id to league.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Notes {
    public class LocationNoteCityData {
        [JsonAttribute("i")]
        public long?  AllianceId;
        [JsonAttribute("c")]
        public DateTime TimeCreated;
        [JsonAttribute("d")]
        public DateTime?  LastDowngradeTime;
        [JsonAttribute("l")]
        public int Level;
        [JsonAttribute("t")]
        public double InfluenceByTechnologies;
        [JsonAttribute("tf")]
        public List <AllianceCityFlag> TournamentFlags;
        [JsonAttribute("cd")]
        public AllianceCityCooloffData CooloffData;
        [JsonAttribute("at")]
        public Dictionary <long, int> TournamentIdToLeague;

        public int?  GetLeagueByTournamentId(int tournamentId) {
            // Returns null when the map is missing or has no entry; the int id is widened to the
            // long key.
            if (TournamentIdToLeague == null || !TournamentIdToLeague.ContainsKey(tournamentId)) return null;
            return TournamentIdToLeague[tournamentId];
        }

        public AllianceCityFlag GetAllianceCityFlag(long locationNoteId, int tournamentId) {
            if (TournamentFlags != null) {
                // RemoveAll edits the stored list, so flags for other tournaments are discarded
                // for good, not just filtered for this call.
                TournamentFlags.RemoveAll(f => f.TournamentId != tournamentId);
            }
            return TournamentFlags != null ? TournamentFlags.Find(f => f.TournamentId == tournamentId && f.OwnerCityId == locationNoteId) : null;
        }

        /// <summary>
        /// True when this city owns a flag in the tournament, or when any league is recorded for
        /// it.
        /// </summary>
        public bool CheckIsEditedInTournament(long locationNoteId, int tournamentId) {
            AllianceCityFlag flag = GetAllianceCityFlag(locationNoteId, tournamentId);
            if (flag != null) return true;
            return GetLeagueByTournamentId(tournamentId).HasValue;
        }

        /// <summary>
        /// False when there is no active tournament prototype; true only when one exists and no
        /// league is recorded for it.
        /// </summary>
        public bool HasDummyFlag(UserReadGuard user) {
            var tournamentPrototypeId = user.Alliance.Tactics.GetActiveTournamentPrototypeId();
            return tournamentPrototypeId.HasValue && !GetLeagueByTournamentId(tournamentPrototypeId.Value).HasValue;
        }
    }
}
