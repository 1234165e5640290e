/*
 * Holds one battle report as received in JSON. It records when and where the battle took place,
 * the attacker and defender with their alliances, who won, troop counts before and after,
 * experience and rating gains, and results for robbery, intelligence, raid and alliance city
 * fights. Only fields and their JSON keys are declared here; no logic runs.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Units;
using Json;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class BattleResult
    {
        [JsonAttribute("t")]
        public DateTime Time;

        [JsonAttribute("s")]
        public long SectorUserId;

        [JsonAttribute("h")]
        public MapObjectTypeId SectorTypeId;

        [JsonAttribute("a")]
        public long AttackerUserId;

        [JsonAttribute("d")]
        public long DefenderUserId;

        /// <summary>
        /// The alliance ids and the attacker's rank are nullable, so code reading them must handle
        /// no value.
        /// </summary>
        [JsonAttribute("m")]
        public long? AttackerAllianceId;

        [JsonAttribute("q")]
        public AllianceMemberRankId? AttackerUserAllianceRankId;

        [JsonAttribute("z")]
        public long? DefenderAllianceId;

        [JsonAttribute("o")]
        public TroopsOrderId AttackerTroopsOrder;

        [JsonAttribute("w")]
        public bool AttackerWon;

        [JsonAttribute("r")]
        public long RefUserId;

        /// <summary>
        /// Troops come as pairs of initial counts and losses under three names: plain, friendly and
        /// opponent.
        /// </summary>
        [JsonAttribute("i")]
        public Troops TroopsInitial;

        [JsonAttribute("l")]
        public Troops TroopsLosses;

        [JsonAttribute("e")]
        public long Experience;

        [JsonAttribute("u")]
        public long NewExperience;

        [JsonAttribute("v")]
        public long RatingPoints;

        /// <summary>
        /// The rating breakdown fields sit next to RatingPoints; nothing here adds them up or
        /// checks them against it.
        /// </summary>
        [JsonAttribute("ra")]
        public long RatingPointsAttacker;

        [JsonAttribute("rd")]
        public long RatingPointsDefender;

        [JsonAttribute("rr")]
        public long RatingPointsRobber;

        [JsonAttribute("ro")]
        public long RatingPointsOccupant;

        [JsonAttribute("rl")]
        public long RatingPointsRaids;

        [JsonAttribute("rw")]
        public long RatingPointsAllianceWars;

        [JsonAttribute("rc")]
        public long RatingPointsAllianceChallenges;

        [JsonAttribute("pv")]
        public long PvPPoints;

        [JsonAttribute("pr")]
        public long Percentage;

        [JsonAttribute("f")]
        public Troops FriendlyTroopsInitial;

        [JsonAttribute("y")]
        public Troops FriendlyTroopsLosses;

        [JsonAttribute("n")]
        public Troops OpponentTroopsInitial;

        [JsonAttribute("p")]
        public Troops OpponentTroopsLosses;

        /// <summary>
        /// These result objects, like every reference-typed field here, stay null unless set, so
        /// readers must check them.
        /// </summary>
        [JsonAttribute("b")]
        public RobberyResult RobberyResult;

        [JsonAttribute("g")]
        public IntelligenceResult IntelligenceResult;

        [JsonAttribute("c")]
        public RaidResult RaidResult;

        [JsonAttribute("x")]
        public double? AntigenGained;

        [JsonAttribute("j")]
        public List<BattleSupporter> Supporters;

        [JsonAttribute("ts")]
        public List<TournamentStatistics> StatisticsByTournament;

        /// <summary>
        /// Effects are grouped per side by user id, with a list of effects for each user.
        /// </summary>
        [JsonAttribute("af")]
        public Dictionary<long, List<LightEffectItem>> AttackerEffectsByUserId;

        [JsonAttribute("df")]
        public Dictionary<long, List<LightEffectItem>> DefenderEffectsByUserId;

        [JsonAttribute("ci")]
        public AllianceCityBattleInfo AllianceCityInfo;

        /// <summary>
        /// Maps a fortification type id to the level that was destroyed.
        /// </summary>
        [JsonAttribute("tf")]
        public Dictionary<int, int> DestroyedFortificationLevelByTypeId;

        [JsonAttribute("fr")]
        public AllianceCityBattleFlagResult AllianceCityFlagResult;
    }
}
