using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Commands
{
    /// <summary>
    /// One page of the alliance rating of a flags tournament within one league: Count alliances
    /// after (Next) or before (Prev) the alliance with the id AllianceId, or from the top of the
    /// league when it is null. An empty page means the league has no more alliances. The
    /// alliance and owner notes of the page are merged into the note caches; the page itself is
    /// read by the caller from Response.Dto.
    /// </summary>
    public class GetNextPageAlliancesInTournamentRatingCmd
        : GameCmd<GetNextPageAlliancesInTournamentRatingCmd.Input, GetNextPageAlliancesInTournamentRatingCmd.Output>
    {
        public GetNextPageAlliancesInTournamentRatingCmd(int prototypeId, long? allianceId, int league, int count, AllianceRatingDirection direction)
        {
            Init("AllianceTactics.GetNextPageAlliancesInTournamentRating", new Input
            {
                PrototypeId = prototypeId,
                AllianceId = allianceId,
                League = league,
                Count = count,
                Direction = direction
            });
        }

        protected override void OnOk(Output result)
        {
            if (result == null) return;
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
        }

        public class Input
        {
            [JsonAttribute("i")] public int PrototypeId;
            [JsonAttribute("a")] public long? AllianceId;
            [JsonAttribute("l")] public int League;
            [JsonAttribute("c")] public int Count;
            [JsonAttribute("d")] public AllianceRatingDirection Direction;
        }

        /// <summary>
        /// Keys follow GetRatingTopCmd.Output.
        /// </summary>
        public class Output
        {
            [JsonAttribute("t")] public List<RatingItem> TopItems;
            [JsonAttribute("a")] public List<AllianceNote> AllianceNotes;
            [JsonAttribute("o")] public List<UserNote> AllianceOwners;
        }
    }
}
