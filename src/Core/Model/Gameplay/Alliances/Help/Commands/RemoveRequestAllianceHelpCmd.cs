namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// Withdraws one of the player's own help requests.
    /// </summary>
    public class RemoveRequestAllianceHelpCmd : BaseRemoveRequestAllianceHelpCmd
    {
        public RemoveRequestAllianceHelpCmd(long requestId)
            : base("AllianceHelp.RemoveRequest", requestId)
        {
        }
    }
}
