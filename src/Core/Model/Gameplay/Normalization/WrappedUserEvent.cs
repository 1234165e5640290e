/*
 * Wraps a caller-supplied action as a normalization event at a given time. When processed, the
 * action gets the user captured at construction rather than the one PostProcess receives, plus
 * fromTime and this event.
 */
using System;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class WrappedUserEvent : NEvent
    {
        private readonly UserEditGuard _user;
        private readonly Action<UserEditGuard, DateTime, INEvent> _action;

        public WrappedUserEvent(UserEditGuard user, DateTime time, Action<UserEditGuard, DateTime, INEvent> action)
            : base(time)
        {
            _user = user;
            _action = action;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            _action.Invoke(_user, fromTime, this);
        }
    }
}
