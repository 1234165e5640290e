/*
 * Asks the server to try to complete a quest, named by a client completion code and a numeric
 * parameter, under the command name TryCompleteQuest. The server's boolean answer reaches Edit,
 * which only logs it as a warning.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class TryCompleteQuestCmd : UserEditCmd<TryCompleteQuestCmd.Input, bool>
    {
        public TryCompleteQuestCmd(QuestCompletionByClientCode code, long param)
        {
            var input = new Input {Code = code, Param = param};
            Init("TryCompleteQuest", input);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Edit(UserEditGuard user, Input input, bool output)
        {
            Log.WarnFormat("TryComplete [RESULT = {0}]", output);
        }

        public class Input
        {
            /// <summary>
            /// The short JSON keys c and p are the wire names of the two inputs.
            /// </summary>
            [Json("c")]
            public QuestCompletionByClientCode Code;

            [Json("p")]
            public long Param;
        }
    }
}
