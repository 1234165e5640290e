using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Users.Notes
{
    public class UserGetNotesCmd : GameCmd<UserGetNotesCmd.Input, UserGetNotesCmd.Output>
    {
        readonly bool _updateNotes;

        public UserGetNotesCmd(IEnumerable<long> userIds, bool updateNotes = true)
        {
            _updateNotes = updateNotes;

            // A passed List is used as is, and other sequences are copied. Later changes to a
            // passed list reach the request.
            Init("GetUserNotes", new Input()
            {
                UserIds = userIds as List<long> ?? new List<long>(userIds)
            });
        }

        public UserGetNotesCmd(IEnumerable<string> userSocialIds, bool updateNotes = true)
        {
            _updateNotes = updateNotes;

            Init("GetUserNotes", new Input()
            {
                UserSocialIds = userSocialIds as List<string> ?? new List<string>(userSocialIds)
            });
        }

        /// <summary>
        /// With both id lists null or empty, puts an empty note list in the response from cache and
        /// returns true. Non-empty input returns false.
        /// </summary>
        protected override bool OnStarting()
        {
            var userIds = Request.Dto.UserIds;
            var userSocialIds = Request.Dto.UserSocialIds;
            if ((userIds != null && userIds.Count > 0) || (userSocialIds != null && userSocialIds.Count > 0))
            {
                return false;
            }

            Response.InitFromCache(new Output()
            {
                Notes = new List<UserNote>()
            });
            return true;
        }

        protected override void OnOk(Output result)
        {
            // Notes are merged into the shared store only when updateNotes was set and the result
            // has notes.
            if (result != null && result.Notes != null && _updateNotes)
            {
                AppModel.UserNotes.Update(result.Notes);
            }
        }

        public class Input
        {
            [JsonAttribute("u")]
            public List<long> UserIds;

            [JsonAttribute("s")]
            public List<string> UserSocialIds;
        }

        public class Output
        {
            [JsonAttribute("z")]
            public List<UserNote> Notes;
        }
    }
}
