using System;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Normalization
{
    /// <summary> This class allows using EventWrapper as extension. </summary>
    public static class NormalizationWrapperUtility
    {
        /// <summary>
        /// Returns the user, time and action wrapped together as an NEvent.
        /// </summary>
        public static NEvent Normalize(this UserEditGuard user, DateTime time, Action<UserEditGuard, DateTime, INEvent> action)
        {
            return new WrappedUserEvent(user, time, action);
        }
    }
}
