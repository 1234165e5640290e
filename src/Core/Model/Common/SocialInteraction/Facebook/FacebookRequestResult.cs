/*
 * JSON result of a Facebook app request dialog: the request id, the recipient ids, and whether the
 * user cancelled.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
    public class FacebookRequestResult
    {
        #region Fields

        [JsonAttribute("request")]
        public long RequestId;

        [JsonAttribute("to")]
        public List<long> Recipients;

        [JsonAttribute("cancelled")]
        public bool IsCancelled;

        #endregion
    }
}
