/*
 * At its time, increments the user's robbery counter with the flag false.
 */
using System;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventRobberyAvailable : NEvent
    {
        public NEventRobberyAvailable(DateTime value) : base(value)
        {
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            user.Units.IncRobberyCounter(false);
        }
    }
}
