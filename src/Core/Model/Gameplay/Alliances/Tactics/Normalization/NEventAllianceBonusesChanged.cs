using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization
{
    /// <summary>
    /// The alliance bonuses change at this event's time; resources are normalized up to it with
    /// the bonuses before the change.
    /// </summary>
    public class NEventAllianceBonusesChanged : NEvent
    {
        public NEventAllianceBonusesChanged(DateTime time)
            : base(time)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.Alliance.Tactics.NormalizeHistory(Time);
            user.Alliance.Tactics.OnChanged.Enqueue();
        }
    }
}
