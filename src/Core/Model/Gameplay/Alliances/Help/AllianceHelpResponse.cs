/*
 * Tracks a pending response to one help request. It starts with two refreshes left, and only
 * RefreshesLeft can change after construction.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Help
{
    public class AllianceHelpResponse
    {
        public AllianceHelpResponse(long requestId)
        {
            RequestId = requestId;
            RefreshesLeft = 2;
        }

        public long RequestId { get; private set; }

        public int RefreshesLeft { get; set; }
    }
}
