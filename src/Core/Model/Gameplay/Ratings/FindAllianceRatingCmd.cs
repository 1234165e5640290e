/*
 * Requests the all-time alliance rating around one alliance, limited by a count, under the command
 * name Rating.FindAlliance. On success OnOk stores the returned tops as the AllTime rating and
 * passes the attached user and alliance notes to their app-wide caches.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class FindAllianceRatingCmd : GameCmd<FindAllianceRatingCmd.Input, FindAllianceRatingCmd.Output>
    {
        public FindAllianceRatingCmd(long allianceId, int count)
        {
            var input = new Input
                            {
                                AllianceId = allianceId,
                                Count = count,
                            };
            Init("Rating.FindAlliance", input);
        }

        protected override void OnOk(Output result)
        {
            AppModel.Ratings.Update(RatingPeriod.AllTime, result.Tops);
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
        }

        public class Input
        {
            /// <summary>
            /// The JSON keys a and c carry AllianceId and Count.
            /// </summary>
            [Json("a")]
            public long AllianceId;

            [Json("c")]
            public int Count;
        }

        public class Output
        {
            [Json("c")]
            public DateTime? ThisWeekRatingTime;

            [Json("l")]
            public DateTime? LastWeekRatingTime;

            [Json("t")]
            public Dictionary<long, RatingTop> Tops;

            [Json("u")]
            public List<UserNote> UserNotes;

            [Json("a")]
            public List<AllianceNote> AllianceNotes;
        }
    }
}
