/*
 * Handles the expiry of one recorded troop losses entry by removing it from the list for its type.
 * When the hospital setting asks for it, free losses are re-added to the paid list with a fresh
 * expiration. A losses change event is queued in every case.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventTroopsLossesExpired : NEvent
    {
        public enum LossesType
        {
            Paid, Free, Massacre
        }

        private readonly LossesType _type;
        private readonly TroopsLosses _losses;

        public NEventTroopsLossesExpired(LossesType type, TroopsLosses losses, System.DateTime time)
            : base(time)
        {
            _type = type;
            _losses = losses;
        }

        protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
        {
            var losses = GetTroopsLosses(user, _type);
            losses.Remove(_losses);
            if (_type == LossesType.Free && AppModel.Settings.Features.Hospital.MoveFreeToPaidOnLossesExpire)
            {
                var paidLosses = GetTroopsLosses(user, LossesType.Paid);
                // The copy keeps the original Losses and LossesDate. Only the expiration restarts,
                // counted from fromTime by the resurrection day limit.
                paidLosses.Add(new TroopsLosses
                {
                    Losses = _losses.Losses,
                    LossesDate = _losses.LossesDate,
                    ExpirationDate =
                        fromTime.AddDays(StaticData.Current.ResurrectionData.TroopsResurrectionDaysLimit)
                });
            }
            user.Troops.OnLossesChanged.Enqueue();
        }

        private List<TroopsLosses> GetTroopsLosses(UserEditGuard user, LossesType type)
        {
            // Maps each type to its list on the user; any value outside the three cases throws.
            switch (type)
            {
                case LossesType.Paid:
                    return user.Troops.Losses;
                case LossesType.Free:
                    return user.Troops.FreeLosses;
                case LossesType.Massacre:
                    return user.Troops.MassacreTroopsLosses;
                default:
                    throw new System.Exception("wrong type");
            }
        }
    }
}
