/*
 * Event with a Time that Process applies through a UserEditGuard, starting from a given date.
 */
using System;

namespace Assets.Core.Model.Gameplay.Normalization {
    public interface INEvent {
        DateTime Time { get; }
        void Process(UserEditGuard user, DateTime fromDate);
    }
}
