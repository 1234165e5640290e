/*
 * Requests a rating top for a type and period and writes the reply into RatingManager and the note
 * caches. The period and type are kept in fields because OnOk files the items under them, not
 * under anything in the reply. Each item list is wrapped in a fresh RatingTop, so its
 * StartPosition stays 0 and ItemPositions stays null before merging.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class GetRatingTopCmd : GameCmd
        <GetRatingTopCmd.Input, GetRatingTopCmd.Output>
    {
        private readonly RatingType _type;
        private readonly RatingPeriod _period;

        public GetRatingTopCmd(RatingType type, RatingPeriod period, long entityId, long points, int move, int count)
        {
            _type = type;
            _period = period;
            Init("Rating.GetTop", new Input { RatingType = type, RatingPeriod = period, EntityId = entityId, Points = points, Move = move, Count = count });
        }

        protected override void OnOk(Output result)
        {
            // If a top for this period and type already exists, items are merged by EntityId
            // instead of replacing the top.
            AppModel.Ratings.Update(_period, _type, new RatingTop { Items = result.TopItems });
            if (result.AdditionalItems != null)
            {
                // Extra items, when sent, always go to the PlayerLeague top of the same period,
                // whatever type was asked for.
                AppModel.Ratings.Update(_period, RatingType.PlayerLeague, new RatingTop { Items = result.AdditionalItems });

            }
            // User notes and alliance owners both feed UserNotes; member alliances and alliance
            // notes both feed AllianceNotes.
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.UserNotes.Update(result.AllianceOwners);
            AppModel.AllianceNotes.Update(result.UserAlliances);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
        }

        public class Input
        {
            [Json.JsonAttribute("t")] public RatingType RatingType;
            [Json.JsonAttribute("r")] public RatingPeriod RatingPeriod;
            [Json.JsonAttribute("u")] public long EntityId;
            [Json.JsonAttribute("p")] public long Points;
            [Json.JsonAttribute("m")] public int Move;
            [Json.JsonAttribute("c")] public int Count;
        }

        public class Output
        {
            [Json.JsonAttribute("t")]
            public List<RatingItem> TopItems;

            [Json.JsonAttribute("d")]
            public List<RatingItem> AdditionalItems;

            [Json.JsonAttribute("u")]
            public List<UserNote> UserNotes;

            [Json.JsonAttribute("x")]
            public List<AllianceNote> UserAlliances;

            [Json.JsonAttribute("a")]
            public List<AllianceNote> AllianceNotes;

            [Json.JsonAttribute("o")]
            public List<Assets.Core.Model.Gameplay.Users.Notes.UserNote> AllianceOwners;
        }
    }
}
