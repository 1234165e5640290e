using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Commands
{
    /// <summary>
    /// Applies tactics effects won in a tournament to an alliance: buffs to one's own, debuffs to
    /// another. The caller shows them on the alliance's note before the answer.
    /// </summary>
    public class ApplyEffectsCmd : GameCmdNoResult<ApplyEffectsCmd.Input>
    {
        public ApplyEffectsCmd(long allianceId, int tournamentPrototypeId, List<long> effectTypeIds)
        {
            EventCategory = EventCategory.Alliance;
            Init("AllianceTactics.ApplyEffects", new Input
            {
                AllianceId = allianceId,
                TournamentPrototypeId = tournamentPrototypeId,
                EffectTypeIds = effectTypeIds,
            });
        }

        protected override void OnOk()
        {
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;

            [Json("t")]
            public int TournamentPrototypeId;

            [Json("e")]
            public List<long> EffectTypeIds;
        }
    }
}
