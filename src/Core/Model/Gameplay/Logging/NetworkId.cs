namespace Assets.Core.Model.Gameplay.Logging
{
    /// <summary>
    /// Braredex = 0 is the default; Facebook = 1, as in SocialInvitationNetworkId.
    /// </summary>
    public enum NetworkId
    {
        Braredex		= 0,
        Facebook	= 1
    }
}
