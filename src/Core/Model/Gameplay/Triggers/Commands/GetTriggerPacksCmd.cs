/*
 * Asks the server for trigger packs with no input. On success it passes the returned list to
 * AppModel.Triggers.UpdatePacks, which ignores a null or empty list and otherwise stores each pack
 * by its id.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Commands
{
    public class GetTriggerPacksCmd : GameCmd<Void, GetTriggerPacksCmd.Output>
    {
        public class Output
        {
            [JsonAttribute("p")]
            public List<TriggerPack> Packs;
        }

        public GetTriggerPacksCmd()
        {
            Init("GetTriggerPacks", null);
        }

        protected override void OnOk(Output result)
        {
            AppModel.Triggers.UpdatePacks(result.Packs);
        }
    }
}
