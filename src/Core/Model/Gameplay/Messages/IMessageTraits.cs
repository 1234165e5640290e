/*
 * Maps a Message to an int group id.
 */
using Assets.Core.Model.Gameplay.Messages.Data;

namespace Assets.Core.Model.Gameplay.Messages
{
    public interface IMessageTraits
    {
        int GetGroupId(Message message);
    }
}
