/*
 * Game Center entry points whose bodies do nothing: the user getters return empty strings,
 * IsAuthenticated returns false, and Login, ReportScore, ReportAchievements and ShowAchievements
 * return without invoking any callback they are given.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Dependencies.Social.GameCenter
{
    public static class GameCenterPlugin
    {
        /// <summary>
        /// One achievement entry for ReportAchievements, carrying a key, a progress value and a
        /// per-entry result callback.
        /// </summary>
        public class AchievementProgress
        {
            public string Key;
            public double Progress;
            public Action<bool> ResultCallback;
        }

        public static string GetUserId()
        {
            return string.Empty;
        }

        public static string GetUserName()
        {
            return string.Empty;
        }

        public static void Login(Action<bool> callback)
        {
        }

        public static bool IsAuthenticated()
        {
            return false;
        }

        public static void ReportScore(Dictionary<string, long> scores, Action<bool> callback)
        {
        }

        public static void ReportAchievements(IEnumerable<AchievementProgress> achievements)
        {
        }

        public static void ShowAchievements()
        {
        }
    }
}
