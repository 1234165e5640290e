/*
 * Static description of one story step: display texts and voice URLs, the attacking and defensive
 * location types with their bonuses, the location level and strength, and the level gate.
 */
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class RaidLocationStoryTypeStep
    {
        [Json("i")]
        public int StepId;

        [Json("e")]
        public int StoryId;

        [Json("p")]
        public string PictureUrl;

        [Json("n")]
        public LocalizedText Name;

        [Json("r")]
        public LocalizedText Intro;

        [Json("u")]
        public LocalizedText IntroVoiceUrl;

        [Json("b")]
        public LocalizedText Outro;

        [Json("c")]
        public LocalizedText OutroVoiceUrl;

        [Json("d")]
        public LocalizedText Description;

        [Json("a")]
        public RaidLocationTypeId RaidLocationTypeIdAttacking;

        [Json("o")]
        public RaidLocationTypeId RaidLocationTypeIdDefensive;

        [Json("ab")]
        public RaidLocationStoryBonus AttackingLocationBonus;

        [Json("db")]
        public RaidLocationStoryBonus DefensiveLocationBonus;

        [Json("v")]
        public int RaidLocationLevel;

        /// <summary>
        /// GetCurrentStory opens this step once MaxWonLevel + 1 reaches this value. With StartLevel
        /// 5, a player whose best win is at level 4 qualifies.
        /// </summary>
        [Json("l")]
        public int StartLevel;
        
        [Json("lb")]
        public int? StartLevelB;

        [Json("h")]
        public int Strength;
    }
}
