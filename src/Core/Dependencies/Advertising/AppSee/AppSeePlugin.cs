/*
 * Static entry points for events, screen starts and user ids; each method body is empty, so calls
 * do nothing.
 */
using UnityEngine;

namespace Assets.Core.Dependencies.Advertising.AppSee
{
    public static class AppSeePlugin
    {
        public static void AddEvent(string eventName)
        {
        }

        public static void StartScreen(string screenName)
        {
        }

        public static void SetUserId(string userId)
        {
        }
    }
}
