/*
 * Holds per-contact Viber data as notes and finds them by Viber id or by the social id for the
 * current cluster. ViberNoteManager also applies invitation cooldowns from ViberSentInvitaionData
 * to the stored notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Core.Model.Common.SocialInteraction.Viber
{
    public class ViberNote : INote<string>
    {
        public string Name;
        public string PhotoId;
        public bool Has;
        public DateTime? NextInvitationAvaliable;
        public Dictionary<int, string> SocialIds;

        public string Id { get; set; }
        /// <summary>
        /// Looks up the current cluster in SocialIds. It returns null when there is no map, no
        /// current cluster, or no entry for that cluster, because TryGetValue leaves the out value
        /// null.
        /// </summary>
        public string SocialId {
            get
            {
                if (SocialIds == null)
                    return null;

                var clusterId = AppModel.Auth.GetCurrentClusterId();
                if (!clusterId.HasValue)
                    return null;

                string socialId;
                SocialIds.TryGetValue(clusterId.Value, out socialId);
                return socialId;
            }
        }

        /// <summary>
        /// Copies only the name, photo and Has from the contact data; SocialIds and
        /// NextInvitationAvaliable start as null.
        /// </summary>
        public ViberNote(string id, ViberContactData data) {
            Id = id;
            Name = data.Name;
            PhotoId = data.PhotoId;
            Has = data.Has;
        }
    }

    public class ViberNoteManager : NoteManager<string, ViberNote>
    {
        /// <summary>
        /// Entries for ids with no note are skipped; if an id appears twice, the later entry wins.
        /// </summary>
        public void UpdateInvitationData(IEnumerable<ViberSentInvitaionData> data)
        {
            if (data == null)
                return;

            foreach (var invitation in data.Where(invitation => Contains(invitation.ViberId)))
                this[invitation.ViberId].NextInvitationAvaliable = invitation.AvaliableToSendTime;
        }

        /// <summary>
        /// Linear scan under the Notes lock; each note's SocialId is resolved for the current
        /// cluster, so the match depends on which cluster is active.
        /// </summary>
        public ViberNote GetBySocialId(string socialId)
        {
            if (string.IsNullOrEmpty(socialId))
                return null;

            lock (Notes)
                return Notes.Values.FirstOrDefault(note => note.SocialId != null && note.SocialId.Equals(socialId));
        }

        /// <summary>
        /// Linear scan under the Notes lock that returns the first note whose Id equals viberId, or
        /// null.
        /// </summary>
        public ViberNote GetByViberId(string viberId)
        {
            if (string.IsNullOrEmpty(viberId))
                return null;

            lock (Notes)
                return Notes.Values.FirstOrDefault(note => note.Id != null && note.Id.Equals(viberId));
        }
    }
}
