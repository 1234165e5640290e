/*
 * A normalization event that moves one occupation record into the Collecting state and queues it
 * on the user's occupation-state-changed notification. OccupationNormalizable creates it, using
 * the collection start time as the event time.
 */
using System;
using Assets.Core.Model.Gameplay.Occupation;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventOccupationStartCollection : NEvent
    {
        private readonly UserOccupationInfo _info;

        public NEventOccupationStartCollection(UserOccupationInfo info, DateTime time)
            : base(time)
        {
            _info = info;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            // The record is changed in place, so every holder of this UserOccupationInfo sees the
            // new state before the queued notification is raised.
            _info.State = OccupationState.Collecting;
            user.Occupation.OnUserOccupationStateChanged.Enqueue(_info);
        }
    }
}
