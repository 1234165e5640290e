/*
 * JSON models for Facebook app requests and their senders and recipients, with filters that select
 * requests by their data tag. The creation time is kept as a string and parsed only when first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    public class FacebookRequests
    {
        #region Fields

        [JsonAttribute("data")]
        public List<FacebookRequest> Data;

        #endregion

        #region Methods

        public List<FacebookRequest> GetByData(string data)
        {
            // A null argument selects requests with no data; otherwise the match is exact.
            return data != null
                ? Data.Where(request => request.Data != null && request.Data.Equals(data)).ToList()
                : Data.Where(request => request.Data == null).ToList();
        }

        public List<FacebookRequest> GetByContainsData(params string[] data)
        {
            // Matches by substring: with "invite", a request whose data is "invite_7" is kept. A
            // call with no arguments passes an empty array, which matches nothing.
            return data != null
                ? Data.Where(request => request.Data != null && data.Any(request.Data.Contains)).ToList()
                : Data.Where(request => request.Data == null).ToList();
        }

        #endregion
    }

    public class FacebookRequest
    {
        #region Fields

        [JsonAttribute("id")]
        public string Id;

        [JsonAttribute("created_time")]
        public string CreationTimeStr;

        [JsonAttribute("data")]
        public string Data;

        [JsonAttribute("message")]
        public string Message;

        [JsonAttribute("to")]
        public FacebookNote To;

        [JsonAttribute("from")]
        public FacebookNote From;

        [JsonAttribute("application")]
        public FacebookApplication Application;

        #endregion

        #region Properties

        [JsonSkip]
        private DateTime? _creationTime;
        [JsonSkip]
        public DateTime CreationTime
        {
            // Parsed from CreationTimeStr on first read and cached, so later changes to the string
            // are not reflected.
            get { return _creationTime ?? (_creationTime = DateTime.Parse(CreationTimeStr)).Value; }
        }

        #endregion
    }
}
