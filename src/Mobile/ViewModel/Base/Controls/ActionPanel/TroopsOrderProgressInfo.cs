/*
 * Progress of a troop order. A null order gives null; otherwise each call opens a user guard and
 * asks the troop factory for the order's total time left and total progress.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class TroopsOrderProgressInfo : ProgressInfo
    {
        private readonly TroopsOrder _order;

        public TroopsOrderProgressInfo(TroopsOrder order)
        {
            _order = order;
        }

        public override TimeSpan? GetLeftTime()
        {
            if (_order == null)
                return null;

            // The guard is disposed after each call, so the values reflect the user state at the
            // time of the call.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Troops.Factory.GetOrderTotalTimeLeft(_order, false);
        }

        public override int? GetProgress()
        {
            if (_order == null)
                return null;

            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Troops.Factory.GetOrderTotalProgress(_order);
        }
    }
}
