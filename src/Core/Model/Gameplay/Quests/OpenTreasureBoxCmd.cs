/*
 * Builds the "OpenTreasureBox" user edit command, tagged with the Quests analytics category, which
 * sends a box id and a prototype id and returns a bool.
 */
using Json;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Common.Analytics;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class OpenTreasureBoxCmd : UserEditCmd<OpenTreasureBoxCmd.Input, bool>
    {
        public OpenTreasureBoxCmd(int boxId, int prototypeId)
        {
            EventCategory = EventCategory.Quests;
            Init("OpenTreasureBox", new Input { BoxId = boxId, PrototypeId = prototypeId });
        }

        public class Input
        {
            /// <summary>
            /// Serialized under the short JSON keys "b" and "p".
            /// </summary>
            [JsonAttribute("b")]
            public int BoxId;

            [JsonAttribute("p")]
            public int PrototypeId;
        }
    }
}
