/*
 * Networks 0 to 2; Unknown = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Invitation
{
    public enum SocialInvitationNetworkId
	{
		Unknown		= 0,
		Facebook	= 1,
        Viber       = 2,
	}
}
