/*
 * Holds one alliance's tournament rating entry, fixed at construction: alliance id, points,
 * tournament id and an optional league.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class RatingItemEntity
    {
        public readonly long AllianceId;
        public readonly double Points;
        public readonly long TournamentId;
        public readonly int? LeagueId;

        public RatingItemEntity(long allianceId, double points, long tournamentId, int? leagueId)
        {
            AllianceId = allianceId;
            Points = points;
            TournamentId = tournamentId;
            LeagueId = leagueId;
        }
    }
}
