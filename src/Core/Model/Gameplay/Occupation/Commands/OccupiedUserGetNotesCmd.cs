/*
 * Fetches notes for a set of occupied users from the server and stores them in
 * AppModel.OccupiedUserNotes.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation.Commands
{
    public class OccupiedUserGetNotesCmd : GameCmd<OccupiedUserGetNotesCmd.Input, OccupiedUserGetNotesCmd.Output>
    {
        public OccupiedUserGetNotesCmd(ICollection<long> userIds)
        {
            // A List<long> is reused as given; any other collection is copied. A null argument
            // makes the List constructor throw ArgumentNullException.
            var input = new Input {UserIds = userIds as List<long> ?? new List<long>(userIds)};
            Init(@"Occupation.GetUsers", input);
        }

        /// <summary>
        /// A missing result or missing note list leaves the stored notes untouched.
        /// </summary>
        protected override void OnOk(Output result)
        {
            if (result != null && result.Notes != null)
            {
                AppModel.OccupiedUserNotes.Update(result.Notes);
            }
        }

        public class Input
        {
            [JsonAttribute("u")]
            public List<long> UserIds;
        }

        public class Output
        {
            [JsonAttribute("o")]
            public List<OccupiedUserNote> Notes;
        }
    }
}
