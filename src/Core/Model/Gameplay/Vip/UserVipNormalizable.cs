/*
 * Normalization source for VIP expiry, shared as a lazily created singleton. GetNextEvent yields
 * an NEventVipState once the active state's end time is at or before the given time. It yields
 * nothing while the feature is off or the user has no VIP data or no active state.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Vip
{
    public class UserVipNormalizable : INormalizable
    {
        private static UserVipNormalizable _instance;
        private static readonly object SyncObj = new object();
        public static UserVipNormalizable Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads from both constructing it.
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new UserVipNormalizable();
                        }
                    }
                }
                return _instance;
            }
        }

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            if (!AppModel.Settings.Features.Vip.Enabled)
            {
                return null;
            }

            if (!user.Vip.HasData || user.Vip.ActiveState == null || user.Vip.ActiveState.EndTime > time)
            {
                return null;
            }
            return new NEventVipState(user.Vip.ActiveState);
        }
    }
}
