/*
 * JSON models for Facebook users and a cache of them keyed by Facebook id. FacebookNote resolves
 * the game social id for whichever cluster the player is currently on, using a per-cluster map
 * that FacebookNoteManager fills from GetFacebookUsersCmd results. The manager seeds its cache
 * from account info and incoming requests, and looks notes up by social id under the same lock it
 * uses for updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Misc;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
	public class FacebookNotes
	{
	    #region Fields

        [JsonAttribute("data")]
        public List<FacebookNote> Data;

	    #endregion
	}

	public class FacebookNote : INote<long>
	{
        #region Fields

	    [JsonAttribute("id")]
	    public long Id { get; set; }

        [JsonAttribute("name")]
        public string Name;

        /// <summary>
        /// Cluster id to social id; not part of the JSON, and filled only by
        /// FacebookNoteManager.Update for notes already cached.
        /// </summary>
        [JsonSkip]
        public Dictionary<int, string> SocialIds;

		#endregion

        #region Properties

        [JsonSkip]
        public string SocialId
        {
            get
            {
                if (SocialIds == null)
                {
                    return null;
                }

                var clusterId = AppModel.Auth.GetCurrentClusterId();
                if (!clusterId.HasValue)
                {
                    return null;
                }

                string value;
                // TryGetValue leaves value null when the current cluster has no entry, so each of
                // the three misses returns null.
                SocialIds.TryGetValue(clusterId.Value, out value);
                return value;
            }
        }

		#endregion
	}

    public class FacebookNoteManager : NoteManager<long, FacebookNote>
    {
        #region Methods

	    public void Update(FacebookAccountInfo info)
        {
            if (info == null)
            {
                return;
            }

            var self = new FacebookNote
            {
                Id = info.Id,
                Name = info.Name
            };

            Update(self);
             
            if (info.Requests == null || info.Requests.Data == null)
            {
                return;
            }

            // Only senders not yet cached are added; senders already present are not refreshed
            // from the request.
            var otherUsers = info.Requests.Data.Where(request => request.From != null && !Contains(request.From.Id));
            foreach (var request in otherUsers)
            {
                Update(request.From);
            }
	    }

        public void Update(ICollection<GetFacebookUsersCmd.NoteInfo> infos)
        {
            if (infos == null || infos.Count == 0)
            {
                return;
            }

            // Notes is also the lock object in GetBySocialId, so lookups and social id updates do
            // not interleave.
            lock (Notes)
            {
                if (Notes.Count == 0)
                {
                    return;
                }

                foreach (var info in infos)
                {
                    FacebookNote note;
                    if (!Notes.TryGetValue(info.FacebookId, out note) || note == null)
                    {
                        continue;
                    }

                    // Replaces the whole map for the note; ToDictionary throws if two users share
                    // a cluster.
                    note.SocialIds = info.Users.ToDictionary (u => u.Cluster, u => AuthManager.CreateSocialId (u.SocialId));
                }
            }
        }

        public FacebookNote GetBySocialId(string socialId)
        {
            if (string.IsNullOrEmpty(socialId))
            {
                return null;
            }

            lock (Notes)
            {
                // Linear scan comparing each note's social id for the current cluster; the first
                // match wins.
                return Notes.Values.FirstOrDefault(note => note.SocialId != null && note.SocialId.Equals(socialId));
            }
        }

        #endregion
    }
}
