/*
 * Serialized record of one supporter in a battle: the user id, the troops sent, the troops lost
 * and an optional alliance rank.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class BattleSupporter
    {
        [JsonAttribute("i")]
        public long UserId;
        [JsonAttribute("t")]
        public Troops TroopsInitial;
        [JsonAttribute("l")]
        public Troops TroopsLosses;
        /// <summary>
        /// Nullable, so a supporter with no alliance rank is stored as null rather than a default
        /// rank.
        /// </summary>
        [JsonAttribute("r")]
        public AllianceMemberRankId? AllianceRankId;
    }
}
