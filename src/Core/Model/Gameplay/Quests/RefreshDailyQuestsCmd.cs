/*
 * Server edit command named "RefreshDailyQuests", sent with no input by QuestWrapper.RefreshDaily.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class RefreshDailyQuestsCmd : UserEditCmd<Void>
    {
        public RefreshDailyQuestsCmd()
        {
            Init("RefreshDailyQuests");
        }
    }
}
