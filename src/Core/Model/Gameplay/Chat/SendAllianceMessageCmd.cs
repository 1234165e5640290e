/*
 * Sends an alliance message together with a list of ranks as the alliance command
 * Alliance.SendMessage. On success it copies the server's daily sent counts for leader and
 * deputies into the user's alliance data.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Chat {
    public class SendAllianceMessageCmd: AllianceCmd<SendAllianceMessageCmd.Input, SendAllianceMessageCmd.Output> {
        public SendAllianceMessageCmd(string message, List<int> ranks) {
            EventCategory = EventCategory.None;

            Init("Alliance.SendMessage", new Input { Text = message, Ranks = ranks});
        }

        protected override void OnOkPartial(Output output) {
            using (var editGuard = AppModel.EditUser()) {
                // Inside the edit guard, a missing message record is first created with the
                // current normalization time as its sent date; an existing record keeps its date
                // and only has both counters overwritten with the server's values.
                if (editGuard.Alliance.Message == null) {
                    editGuard.Alliance.Message = new Alliances.Data.AllianceMessageData {MessageSentDate = editGuard.Normalization.Time};
                }

                editGuard.Alliance.Message.LeaderDailyMessagesSent = output.LeaderDailyMessagesSent;
                editGuard.Alliance.Message.DeputiesDailyMessagesSent = output.DeputiesDailyMessagesSent;
            }
        }

        public class Input {
            [Json("t")]
            public string Text;

            [Json("r")]
            public List<int> Ranks;
        }

        public class Output {
            [Json("l")]
            public int LeaderDailyMessagesSent;

            [Json("d")]
            public int DeputiesDailyMessagesSent;
        }
    }
}
