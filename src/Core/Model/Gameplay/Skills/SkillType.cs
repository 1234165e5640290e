/*
 * Static description of one skill type: its display data, its required skills, its effect kind,
 * the types it affects, and one SkillLevelInfo per level.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Skills
{
    /// <summary>
    /// Description of skill and its levels
    /// </summary>
    public class SkillType : ILeveledTypeInfo<SkillLevelInfo>
    {
        [JsonAttribute("i")]
        public int Id;
        [JsonAttribute("n")]
        public LocalizedText Name;
        [JsonAttribute("u")]
        public string IconUrl;
        [JsonAttribute("ui")] public string UnityIcon;
        [JsonAttribute("x")]
        public int X;
        [JsonAttribute("y")]
        public int Y;
        [JsonAttribute("r")]
        public List<RequiredSkill> RequiredSkills;
        [JsonAttribute("e")]
        public SkillEffectTypeId EffectTypeId;
        [JsonAttribute("t")]
        public List<int> AffectedTypes;
        /// <summary>
        /// Indexed by level minus one, so level 1 is entry 0.
        /// </summary>
        [JsonAttribute("l")]
        public SkillLevelInfo[] LevelInfos { get; set; }

        /// <summary>
        /// Zero when LevelInfos is null.
        /// </summary>
        public int LevelsCount => LevelInfos?.Length ?? 0;
    }

}
