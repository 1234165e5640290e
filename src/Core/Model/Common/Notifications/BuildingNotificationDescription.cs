/*
 * Pairs a building id with a finish time. Both values are set once in the constructor, and the
 * private setters keep them fixed afterwards.
 */
using Assets.Core.Model.Gameplay.Misc;
using System;

namespace Assets.Core.Model.Common.Notifications
{
    public class BuildingNotificationDescription
    {
        public BuildingNotificationDescription(int buildingId, DateTime finishTime)
        {
            BuildingId = buildingId;
            FinishTime = finishTime;
        }

        public int BuildingId { get; private set; }

        public DateTime FinishTime { get; private set; }
    }
}
