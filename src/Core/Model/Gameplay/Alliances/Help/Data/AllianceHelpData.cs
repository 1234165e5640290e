using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// The alliance's open help requests.
    /// </summary>
    public class AllianceHelpData
    {
        [Json("r")]
        public List<AllianceHelpRequest> Requests;
    }
}
