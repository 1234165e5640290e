/*
 * Clan member status, with implicit values Normal 0 and Invited 1.
 */
namespace Assets.Core.Model.Gameplay.Clan
{
    public enum ClanMemberState
    {
        Normal,
        Invited,
    }
}
