/*
 * Base class for hospital commands, with two helpers for loss records. RemoveLosses subtracts
 * troop counts from a list of records. Copy makes a snapshot of such a list so that Undo can
 * restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
    public abstract class HospitalCmd<TInput, TOutput> : UserEditCmd<TInput, TOutput>
    {
        protected HospitalCmd()
        { }

        protected static void RemoveLosses(UserReadGuard user, List<TroopsLosses> losses, Troops.Troops removing)
        {
            foreach (var pair in removing.CountByType)
            {
                long count = pair.Value;

                // Walks the records from last to first, so that RemoveAt(i) never shifts a record
                // not yet visited. Each record gives up as much of the remaining count as it
                // holds. Example: removing 5 of a type when the last record holds 3 and an earlier
                // one holds 4 drops the key from the last record, leaves 2 to remove, and reduces
                // the earlier record to 2.
                for (int i = losses.Count - 1; i >= 0; i--)
                {
                    var l = losses[i];

                    long lo;
                    if (!l.Losses.CountByType.TryGetValue(pair.Key, out lo))
                        continue;

                    long min = Math.Min(lo, count);
                    if (lo == min) l.Losses.CountByType.Remove(pair.Key);
                    else l.Losses.CountByType[pair.Key] -= min;

                    // A record left with no troops is deleted from the list.
                    if (l.Losses.IsEmpty)
                        losses.RemoveAt(i);

                    if (count == min)
                        break;

                    count -= min;
                }
            }

            // The event is queued once, after every type has been processed, even if nothing
            // matched.
            user.Troops.OnLossesChanged.Enqueue();
        }

        protected static List<TroopsLosses> Copy(List<TroopsLosses> losses)
        {
            if (losses == null)
                return null;

            // Each record is cloned so that later edits to the live list do not change the
            // snapshot. A null list stays null.
            return losses.Select(t => t.Clone()).ToList();
        }
    }
}
