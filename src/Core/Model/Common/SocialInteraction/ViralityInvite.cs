/*
 * Describes an invitation into a cluster from either a Facebook or a Viber sender; each
 * constructor sets one sender field and leaves the other null.
 */
namespace Assets.Core.Model.Common.SocialInteraction 
{
    using Facebook;

    public class ViralityInvite
    {
        public int ToCluster;
        public long? FromFacebookId;
        public string FromViberId;

        public ViralityInvite(FacebookRequest request, int clusterId)
        {
            FromFacebookId = request.From.Id;
            ToCluster = clusterId;
        }

        public ViralityInvite(int clusterId, string viberId)
        {
            ToCluster = clusterId;
            FromViberId = viberId;
        }
    }
}
