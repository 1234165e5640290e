using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Sends the already serialized business ids string to the game server. Success needs no local
    /// handling.
    /// </summary>
    public class SetFacebookBusinessIdsCmd : GameCmdNoResult<string>
    {
        public SetFacebookBusinessIdsCmd(string businessIdsSerialized)
        {
            Init("SetUserFacebookBusinessIds", businessIdsSerialized);
        }

        protected override void OnOk()
        {
        }
    }
}
