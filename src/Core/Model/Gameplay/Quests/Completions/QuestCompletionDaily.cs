/*
 * Daily quest condition holding one value, a duration in minutes, under key d.
 */
using Json;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionDaily {
    [JsonAttribute("d")] public double DurationMinutes;
  }
}
