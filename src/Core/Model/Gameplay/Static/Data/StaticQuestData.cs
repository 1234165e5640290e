/*
 * JSON-mapped quest configuration: stats-based quest types with their levels, colors for
 * aggressive packs, optional tutorial quest bounds, and quest prizes nested under two int keys.
 * Each stats quest level pairs platform achievement ids with a prototype id and the stat value
 * required. ColorData can carry a color as packed ARGB, an RGB string or a list of HSV entries.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Completions;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticQuestData
    {
        [Json.Json("s")]
        public List<StatsQuestType> StatsQuestTypes;

        [Json.Json("c")]
        public List<ColorData> AggressivePacksColors;

        /// <summary>
        /// The three tutorial settings are nullable, so an absent JSON key stays null rather than
        /// reading as zero.
        /// </summary>
        [Json.Json("tqc")]
        public int? TutotialQuestsCount;

        [Json.Json("tqi")]
        public int? TutotialQuestMinPrototypeId;

        [Json.Json("tqa")]
        public int? TutotialQuestMaxPrototypeId;

        [Json.Json("dqb")]
        public Dictionary<int, Dictionary<int, UserPrize>> DynamicMinesQuestBonus;
    }

    public class StatsQuestType
    {
        [Json.Json("s")]
        public StatsTypeId StatsId;

        [Json.Json("l")]
        public List<StatsQuestLevel> Levels;
    }

    public class StatsQuestLevel
    {
        [Json.Json("gc")]
        public string GameCenterId;

        [Json.Json("gp")]
        public string GooglePlayId;

        [Json.Json("p")]
        public int PrototypeId;

        [Json.Json("r")]
        public double RequiredValue;
    }


    public class HSV
    {
        /// <summary>
        /// Each HSV component is nullable, so a partial entry can leave some channels unset.
        /// </summary>
        [Json.Json("h")]
        public int? H;

        [Json.Json("s")]
        public float? S;

        [Json.Json("v")]
        public float? V;
    }

    public class ColorData
    {
        [Json.Json("argb")]
        public int? Argb;

        [Json.Json("rgb")]
        public string Rgb;

        [Json.Json("hsv")]
        public List<HSV> Hsv = new List<HSV>();

        /// <summary>
        /// Sets only Argb; Rgb stays null and Hsv starts as an empty list.
        /// </summary>
        public ColorData(int argb)
        {
            this.Argb = argb;
        }
    }
}
