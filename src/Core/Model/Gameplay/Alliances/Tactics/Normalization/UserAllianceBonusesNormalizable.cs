/*
 * A single shared normalizer that turns the next pending alliance bonus change into an event once
 * normalization reaches that change's time.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization
{
    /// <summary>
    /// Brings in the alliance bonus changes as their times come.
    /// </summary>
    public class UserAllianceBonusesNormalizable : INormalizable
    {
        public static readonly UserAllianceBonusesNormalizable Instance = new UserAllianceBonusesNormalizable();

        private UserAllianceBonusesNormalizable()
        {
        }

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var next = user.Alliance.Tactics.NextHistoryDeltaTime;
            // Null means nothing to do yet: no change is pending, or it lies after time; a change
            // exactly at time is emitted, e.g. next 10:00 and time 10:00 give an event.
            return next == null || next.Value > time ? null : new NEventAllianceBonusesChanged(next.Value);
        }
    }
}
