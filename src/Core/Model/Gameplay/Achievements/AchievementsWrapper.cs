/*
 * Adds the mutating side of achievement tracking. Marking an achievement read flags it, records a
 * type-and-level entry in the shared ReadAchievements set, and raises OnAchievementsChanged when
 * the set accepts the entry. ApplyReadAchievements replays the stored entries onto the game-data
 * achievements, and UndoPurgeReadAchievements puts back the entries that PurgeReadAchievements
 * handed out.
 */
using Assets.Core.Model.Gameplay.Users;
using Json;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Achievements
{
    public class AchievementsWrapper : AchievementsWrapperReadOnly
    {
        public AchievementsWrapper(User user) : base(user)
        {
        }

        public void UndoPurgeReadAchievements(IEnumerable<ReadAchievementDto> achievements)
        {
            foreach (ReadAchievementDto achievement in achievements)
            {
                ReadAchievements.Add(achievement);
            }
        }

        public void MarkAchievementAsRead(Achievement achievement)
        {
            achievement.IsRead = true;

            var readAchievementDto = new ReadAchievementDto
            {
                Level = achievement.Level,
                TypeId = achievement.TypeId
            };
            if (ReadAchievements.Add(readAchievementDto))
                OnAchievementsChanged.Enqueue();
        }

        public void ApplyReadAchievements()
        {
            // ToList takes a snapshot because MarkAchievementAsRead adds to ReadAchievements
            // during the loop. Iterating the live set would invalidate its enumerator.
            foreach (ReadAchievementDto ach in ReadAchievements.ToList())
            {
                MarkAchievementAsRead(
                    GameData.StatsData.Achievements.First(x => x.TypeId == ach.TypeId && x.Level == ach.Level));
            }
        }
    }

    public class ReadAchievementDto
    {
        [JsonAttribute("i")]
        public AchievementTypeId TypeId;

        [JsonAttribute("l")]
        public int Level;
    }
}
