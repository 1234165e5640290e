/*
 * View model for a hospital tab that shows one of two lists of troop losses: the healing tab shows
 * the free losses and the other tab the paid ones. SetTab picks the list, and LoadLosses sorts it
 * by PurePower, largest first, and binds it to MilitaryHospitalItems. The expiration time is kept
 * per list and read through ExpirationTime. The bottom control's max-selected action, wired in
 * Initialize, fills the healing queue greedily up to the technology time limit, and the select-all
 * toggle sets each row to its minimum or maximum quantity.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.Mobile.ViewModel.Military.Controls;

namespace Assets.Mobile.ViewModel.Military.Forms.Hospital
{
    public class MilitaryHospitalTabContext : HospitalTabContext
    {
        /// <summary>
        /// Rows bound to the list of the current tab; LoadLosses rebuilds them on each call.
        /// </summary>
        public readonly ContextList<HospitalListItemContext> MilitaryHospitalItems = new ContextList<HospitalListItemContext>();
        public readonly DoubleProperty CapacityTotal = new DoubleProperty();
        public readonly DoubleProperty CapacityCurrent = new DoubleProperty();
        public readonly MilitaryHospitalActionsContext BottomControl = new MilitaryHospitalActionsContext();
        /// <summary>
        /// Flipped by Reset on each call, so its value alternates rather than holding a lasting
        /// state.
        /// </summary>
        public readonly BoolProperty ResetVloc = new BoolProperty();
        public readonly FloatProperty HealingProgress = new FloatProperty();
        public readonly BoolProperty SelectedAll = new BoolProperty();

        /// <summary>
        /// Current tab; Tab.Heailing selects the free losses, any other value the paid ones.
        /// </summary>
        private Tab _tab;
        private DateTime _freeLossesExripationTime;
        private DateTime _lossesExripationTime;

        /// <summary>
        /// Reads and writes the expiration field that belongs to the current tab, so changing the
        /// tab also changes what this returns.
        /// </summary>
        public override DateTime ExpirationTime
        {
            get { return _tab == Tab.Heailing ? _freeLossesExripationTime : _lossesExripationTime; }
            set
            {
                if (_tab == Tab.Heailing)
                    _freeLossesExripationTime = value;
                else
                    _lossesExripationTime = value;
            }
        }

        public void SetTab(int value)
        {
            // Compared before _tab is assigned, so Reset runs only when the tab really changes;
            // the same index just reloads the losses.
            if ((int) _tab != value)
            {
                Reset();
            }
            _tab = (Tab) value;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                LoadLosses(user);
            }
        }

        protected override void OnDisabled()
        {
            SelectedAll.Set(false);
            SelectAllTroops(SelectedAll.Value);
        }
        
        protected override void Initialize(UserReadGuard user)
        {
            base.Initialize(user);
            // Without this hook the bottom control's max-selected toggle would not fill the queue.
            BottomControl.OnMaxSelectedAction = OnQueueMaxSelected;
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            // Used power and power limit of the free losses, set whichever tab is shown.
            CapacityCurrent.Set(user.Troops.GetFreeLossesPurePower());
            CapacityTotal.Set(user.Troops.GetFreeLossesPowerLimit());
        }

        protected override void LoadLosses(UserReadGuard user)
        {
            base.LoadLosses(user);

            if (_tab == Tab.Heailing)
            {
                // Sorted in place, largest PurePower first; OnQueueMaxSelected fills the queue in
                // this same order.
                LossesFreeParams.Sort((a, b) => b.PurePower.CompareTo(a.PurePower));
                MilitaryHospitalItems.Set(user, LossesFreeParams);
            }
            else
            {
                LossesPaidParams.Sort((a, b) => b.PurePower.CompareTo(a.PurePower));
                MilitaryHospitalItems.Set(user, LossesPaidParams);
            }
        }

        protected override void CalculateLossesTime(TroopsLosses loss, bool isFree)
        {
            base.CalculateLossesTime(loss, isFree);

            // Keeps the two expirations apart so ExpirationTime can serve either tab.
            if (isFree)
                _freeLossesExripationTime = loss.ExpirationDate;
            else
                _lossesExripationTime = loss.ExpirationDate;
        }

        protected override void SetLossesForResurrection(int id, HospitalTroopParams param)
        {
            base.SetLossesForResurrection(id, param);
            // The bottom control always gets the free losses, whichever tab is shown.
            BottomControl.SetLosses(FreeLosses);
        }

        /// <summary>
        /// Clears every selection first; then, if max is selected, walks the rows in list order
        /// adding healing time up to the queue limit. Example with a 100 s limit: a row needing 60
        /// s fits whole (time 60); the next needs 50 s for 5 units at 10 s each, so units are added
        /// one by one to 70, 80, 90, 100, the fifth would give 110 and is dropped, leaving 4
        /// selected; a later row that does not fit whole then ends the loop.
        /// </summary>
        private void OnQueueMaxSelected(bool isMaxSelected)
        {
            foreach (var item in MilitaryHospitalItems)
            {
                item.SelectTroops(0);
            }

            if (!isMaxSelected)
                return;

            double time = 0;
            var troopsToHealCount = 0;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var timeLimit = user.Technologies.GetHospitalHealingQueueLimit();
                var timeSecondsLimit = timeLimit.TotalSeconds;
                foreach (var item in MilitaryHospitalItems)
                {
                    var troopTime = item.TroopsHealingTimeMax;
                    var troopTimeSeconds = troopTime.TotalSeconds;
                    var maxUnit = item.MaxUnitQuantity;
                    var currentTime = time + troopTimeSeconds;
                    // Equal counts as fitting, so a row is taken whole when its full time ends
                    // exactly on the limit.
                    if (timeSecondsLimit.CompareTo(currentTime) >= 0)
                    {
                        time += troopTimeSeconds;
                        item.SelectTroops(maxUnit);
                    }
                    else
                    {
                        // Limit already reached, so no later row can add anything.
                        if (timeSecondsLimit <= time)
                            break;
                        
                        for (int i = 1; i <= maxUnit; i++)
                        {
                            // Healing time of a single unit of this row's troop type.
                            var troop = user.Troops.GetHealingTime(new Troops(item.CurrentId, 1)).TotalSeconds;
                            time += troop;
                            troopsToHealCount = i;
                            // Over the limit: undo the last unit so the total stays within it.
                            if (timeSecondsLimit.CompareTo(time) < 0)
                            {
                                time -= troop;
                                troopsToHealCount = i-1;
                                break;
                            }
                        }
                        item.SelectTroops(troopsToHealCount);
                    }
                }
            }
        }

        private void SelectAllTroops(bool value)
        {
            foreach (var item in MilitaryHospitalItems)
            {
                // Off selects the minimum quantity, on the maximum.
                item.SelectTroops(!value ? item.MinUnitQuantity : item.MaxUnitQuantity);
            }
        }

        protected void OnSelectAllClick()
        {
            // Toggles first, then applies the new value to every row.
            SelectedAll.Set(!SelectedAll.Value);
            SelectAllTroops(SelectedAll.Value);
        }

        public void Reset()
        {
            ResetVloc.Set(!ResetVloc.Value);
        }
    }
}
