/*
 * A named policy that runs a periodic action on an effect item at a given time and returns a bool.
 */
using System;

namespace Assets.Core.Model.Gameplay.Effects.PeriodicActionsPolicies {
    public interface IPeriodicActionsPolicy {
        string PolicyName { get; }
        bool ExecutePeriodicAction(UserEditGuard user, EffectItem item, DateTime time);
    }
}
