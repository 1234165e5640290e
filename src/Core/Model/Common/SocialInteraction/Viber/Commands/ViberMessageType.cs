/*
 * Message kinds with explicit values 1 to 4; the value 0 names no member.
 */
namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
    public enum ViberMessageType
    {
        Invite = 1,
        Help = 2,
        BeatMe = 3,
        Reward = 4,
    }
}
