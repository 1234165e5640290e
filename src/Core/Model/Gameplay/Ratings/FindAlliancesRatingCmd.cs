/*
 * Requests a page of the alliance rating filtered by name, starting at a given index. On success
 * it spreads the reply over three caches: rating tops, alliance notes, and the user notes of
 * alliance owners. The constructor builds the request once through Init, and OnOk takes the parsed
 * Output.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class FindAlliancesRatingCmd : GameCmd<FindAlliancesRatingCmd.Input, FindAlliancesRatingCmd.Output>
    {
        public FindAlliancesRatingCmd(string name, int indexFrom, int count)
        {
            // Short names are always requested; callers have no way to turn them off.
            Init("Rating.FindAlliances",
                 new Input { Name = name, IndexFrom = indexFrom, MaxCount = count, WithShortNames = true });
        }

        protected override void OnOk(Output result)
        {
            // Tops are stored under the all-time period whatever the reply holds. Each one merges
            // into an existing top of the same type.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
        }

        public class Input
        {
            [Json.JsonAttribute("n")] public string Name;
            [Json.JsonAttribute("f")] public int IndexFrom;
            [Json.JsonAttribute("c")] public int MaxCount;
            [Json.JsonAttribute("s")] public bool WithShortNames;
        }

        public class Output
        {
            [Json.JsonAttribute("c")] public DateTime? ThisWeekRatingTime;
            [Json.JsonAttribute("l")] public DateTime? LastWeekRatingTime;
            [Json.JsonAttribute("t")] public System.Collections.Generic.Dictionary<long, RatingTop> Tops;
            [Json.JsonAttribute("a")] public System.Collections.Generic.List<AllianceNote> AllianceNotes;
            [Json.JsonAttribute("o")] public System.Collections.Generic.List<UserNote> AllianceOwners;
        }
    }
}
