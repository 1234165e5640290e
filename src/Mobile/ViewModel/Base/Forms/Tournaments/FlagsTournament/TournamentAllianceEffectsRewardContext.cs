/*
 * Fills the reward panel of a finished flags tournament. Set lists every alliance effect type from
 * static data, split into buffs and debuffs. It then picks the alliance rating bonus scale for the
 * league recorded in the tournament completion. From that scale it publishes the number of rating
 * positions and how many grant a debuff limit, along with the own-flag keeping figures from
 * settings. The effect lists are filled before the league checks, so they are set even when the
 * league data is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class TournamentAllianceEffectsRewardContext : SimpleContext
    {

        public readonly IntProperty RatingPositionsCount = new IntProperty();
        public readonly IntProperty TopPositionsCount = new IntProperty();
        public readonly IntProperty BonusPointsPercentCount = new IntProperty();
        public readonly IntProperty BonusBuffCount = new IntProperty();
        public readonly IntProperty MaxBonusBuffCount = new IntProperty();

        public readonly ContextList<AllianceEffectItemContext> AllianceBuffEffectsList = new ContextList<AllianceEffectItemContext>();
        public readonly ContextList<AllianceEffectItemContext> AllianceDebuffEffectsList = new ContextList<AllianceEffectItemContext>();

        public void Set(UserReadGuard user, QuestState questState)
        {
            if (questState == null)
            {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return;
            }
            // Reads the first completion only; the quest state is expected to hold at least one.
            var completion = questState.Completions[0].Tournament;
            if (completion == null)
            {
                return;
            }

            List<AllianceTacticsEffectType> allianceBuffEffectTypes;
            List<AllianceTacticsEffectType> allianceDebuffEffectTypes;
            GetEffects(out allianceBuffEffectTypes, out allianceDebuffEffectTypes);
            AllianceBuffEffectsList.Set(allianceBuffEffectTypes);
            AllianceDebuffEffectsList.Set(allianceDebuffEffectTypes);

            // Leagues count from 1, so league 1 maps to index 0; a league of 0 or less, or no
            // bonus table, returns here with the count properties left as they were.
            int leagueIndex = completion.AllianceLeague - 1;
            if (quest.TournamentAllianceRatingBonuses == null || leagueIndex < 0)
            {
                return;
            }

            // A league beyond the table uses the last scale: league 5 with three scales gives
            // index 4, clamped to 2.
            if (leagueIndex >= quest.TournamentAllianceRatingBonuses.Count)
            {
                leagueIndex = quest.TournamentAllianceRatingBonuses.Count - 1;
            }

            var leagueBonusScale = quest.TournamentAllianceRatingBonuses[leagueIndex];
            // A scale with null Items counts as 0 positions.
            var leageRatingBonusCount = leagueBonusScale.Items != null ? leagueBonusScale.Items.Count : 0;
            var topRatingPositions = GetRatingTopPositions(leagueBonusScale);
        
            RatingPositionsCount.Set(leageRatingBonusCount);
            TopPositionsCount.Set(topRatingPositions);
            BonusPointsPercentCount.Set(AppModel.Settings.Features.AllianceCityFlag.OwnFlagKeepingBonusPercent);
            BonusBuffCount.Set(TournamentHelper.GetAdditionaBuff(completion));
            MaxBonusBuffCount.Set(AppModel.Settings.Features.AllianceCityFlag.KeepingOwnFlagBonuses.BuffsCount);
        }

        private static void GetEffects(out List<AllianceTacticsEffectType> buffs, out List<AllianceTacticsEffectType> debuffs)
        {
            buffs = new List<AllianceTacticsEffectType>();
            debuffs = new List<AllianceTacticsEffectType>();

            var allianceTacticsStaticData = StaticData.Current.AllianceData.TacticsData;
            // Missing static data leaves both lists empty, so Set passes two empty lists on.
            if (allianceTacticsStaticData == null)
            {
                return;
            }
            var allianceEffectTypes = allianceTacticsStaticData.AllianceEffectTypes;
            if (allianceEffectTypes == null)
            {
                return;
            }

            foreach (var effect in allianceEffectTypes)
            {
                // Any applying type other than Buff lands in the debuff list.
                var effectsOfType = (effect.ApplyingType == AllianceEffectApplyingType.Buff ? buffs : debuffs);
                effectsOfType.Add(effect);
            }
        }

        /// <summary>
        /// Counts rating positions whose prize list holds at least one prize with alliance tactics
        /// bonuses and a MaxDebuffsNumber set; positions with a null prize list are skipped. For
        /// example, a scale of 10 positions where 3 carry such a prize gives 3.
        /// </summary>
        private static int GetRatingTopPositions(BonusScale leagueBonusScale)
        {
            if (leagueBonusScale == null || leagueBonusScale.Items == null)
            {
                return 0;
            }
            var result = 0;
            foreach (var item in leagueBonusScale.Items)
            {
                if (item.Value == null)
                {
                    continue;
                }
                var allianceTacticsBonus = item.Value.Find(uzerPrize => uzerPrize.AllianceTacticsBonuses != null && uzerPrize.AllianceTacticsBonuses.MaxDebuffsNumber != null);

                if (allianceTacticsBonus != null)
                {
                    result++;
                }
            }

            return result;
        }
    }
}
