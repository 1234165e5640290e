using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Gifts
{
    /// <summary>
    /// Redeems a gift code. A good code opens the gift's quest, whose reward the player then
    /// takes; a wrong one may block codes for a while, which the server answers with BlockedTo.
    /// </summary>
    public class GiftApplyCodeCmd : UserEditCmd<string, GiftApplyCodeCmd.Output>
    {
        public GiftApplyCodeCmd(string code)
        {
            Init("Gift.ApplyCode", code);
        }

        protected override void Validate(UserReadGuard user, string code)
        {
            var blockedTo = user.Gifts.BlockedTo;
            if (blockedTo != null && blockedTo.Value > AppModel.ServerTime.UtcNow)
                throw new ClientLogicException("Gift codes are blocked till {0}", blockedTo.Value);
        }

        protected override void Edit(UserEditGuard user, string code, Output output)
        {
            user.Gifts.BlockedTo = output.BlockedTo;
            if (output.Quest == null || output.State == null)
                return;
            user.Quests.Update(new List<Quest> { output.Quest });
            user.Quests.AddState(output.State);
            user.Quests.CacheStates();
        }

        public class Output
        {
            [Json("q")]
            public Quest Quest;

            [Json("s")]
            public QuestState State;

            [Json("b")]
            public System.DateTime? BlockedTo;
        }
    }
}
