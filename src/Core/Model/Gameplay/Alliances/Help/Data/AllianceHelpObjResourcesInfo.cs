using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// What a resources help request asks for, what members have sent that has not arrived yet,
    /// and what has arrived.
    /// </summary>
    public class AllianceHelpObjResourcesInfo
    {
        [Json("r")]
        public Resources ResourcesRequested;

        [Json("u")]
        public Resources ResourcesUnconfirmed;

        [Json("c")]
        public Resources ResourcesConfirmed;
    }
}
