/*
 * Chat rooms; Common = -1 sits below Main = 0, which is the default.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public enum AllianceChatRoomId
    {
        Common = -1,
        Main = 0,
        Trusted = 1,
    }
}
