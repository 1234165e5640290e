/*
 * Moves the chosen troop types out of the free losses and into a paid loss record dated at the
 * normalization time. Validate adds up, across every free record, the counts of the requested
 * types in _removedTroops. PreEdit snapshots the free losses, subtracts that total, and replaces
 * any paid record with exactly the same date by one merged record placed at the front. Edit redoes
 * the subtraction from the snapshot using the Output's counts and swaps in the Output's record.
 * Undo restores the snapshot and the earlier record.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class RemoveHealingCmd : HospitalCmd<RemoveHealingCmd.Input, RemoveHealingCmd.Output>
    {
        List<TroopsLosses> _prevLosses;
        TroopsLosses _prevPaidLosses;
        TroopsLosses _addedPaidLosses;
        Troops.Troops _removedTroops;

        public RemoveHealingCmd(List<int> troopTypes)
        {
            Init("RemoveHealing", new Input {
                    TroopsTypes = troopTypes
            });
        }
        
        protected override void Validate(UserReadGuard user, Input input)
        {
            // Example: free records holding 3 and 2 of type 7, with input [7], give 5 of type 7.
            _removedTroops = new Troops.Troops();  

            foreach (var tl in user.Troops.FreeLosses)
            {
                foreach (var type in input.TroopsTypes)
                {
                    // TryGetValue leaves count at 0 for a missing type, so types with no losses
                    // are skipped.
                    tl.Losses.CountByType.TryGetValue(type, out long count);
                    
                    if(count > 0)
                        _removedTroops.AddTroops(type, count);
                }  
                   
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _prevLosses = Copy(user.Troops.FreeLosses);
            RemoveLosses(user, user.Troops.FreeLosses, _removedTroops);

            var now = user.Normalization.Time;
            // A paid record is merged only when its LossesDate equals now exactly.
            int pi = user.Troops.Losses.FindIndex(troopsLosses => troopsLosses.LossesDate == now);
            if (pi >= 0)
            {
                _prevPaidLosses = user.Troops.Losses[pi];
                user.Troops.Losses.RemoveAt(pi);
            }

            // The record expires after the resurrection day limit from static data, counted from
            // now.
            _addedPaidLosses = new TroopsLosses {
                    LossesDate = now,
                    ExpirationDate = now.AddDays(StaticData.Current.ResurrectionData.TroopsResurrectionDaysLimit),
                    Losses = _prevPaidLosses != null ? Troops.Troops.AddTroops(_removedTroops, _prevPaidLosses.Losses) : _removedTroops,
            };
            user.Troops.Losses.Insert(0, _addedPaidLosses);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {

            // The snapshot is restored first, so that the Output's counts are subtracted from the
            // state before this command rather than on top of the local subtraction.
            user.Troops.FreeLosses = _prevLosses;
            RemoveLosses(user, user.Troops.FreeLosses, output.RemovedTroops);

            user.Troops.Losses.Remove(_addedPaidLosses);
            // The Output's record is appended at the end, while PreEdit inserted the local record
            // at index 0.
            user.Troops.Losses.Add(output.PaidLosses);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Troops.FreeLosses = _prevLosses;
            user.Troops.Losses.Remove(_addedPaidLosses);
            if (_prevPaidLosses != null)
                user.Troops.Losses.Add(_prevPaidLosses);

            return false;
        }

        public class Input
        {
            [Json("g")]
            public List<int> TroopsTypes;
        }

        public class Output
        {
            [Json("p")]
            public Troops.Troops RemovedTroops;

            [Json("t")]
            public TroopsLosses PaidLosses;
        }
    }
}
