/*
 * Fills a timed popup that lists items the player can use, or buy and then use. A State subclass
 * supplies the header, description and info texts, an optional deadline, an optional key selector
 * and the item entries from GetItems. Set copies the texts into bindable properties, merges
 * entries that share a key, puts entries with a positive count first, turns each entry into a
 * list-item state, flags the final row as last and fills Items. The three state variants differ
 * only in which actions each entry gets: a plain supplied action, a use action from a newly
 * created item context, or use plus buy-and-use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using IDeadlineState = Assets.Core.ViewModel.Common.Navigation.IDeadlineState;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup
{
    public partial class BuyAndUseItemContext : CloseByTimerPopupContext<BuyAndUseItemContext.State>
    {
        public abstract class State : IDeadlineState
        {
            public string Header;

            public string Description;

            public string Info;

            public DateTime? Deadline { get; set; }

            /// <summary>
            /// Entries whose parameters map to the same int are merged by GetMerged; when this is
            /// null the entries are shown unmerged.
            /// </summary>
            public Func<BlackMarketItemBaseContext.Parameters, int> KeySelector;

            /// <summary>
            /// The shown overrides return lazy sequences, so their per-entry work runs each time
            /// the sequence is enumerated.
            /// </summary>
            public abstract IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems();
        }

        public class ItemActions
        {
            public Action UseItemAction;

            public Action BuyAndUseItemAction;
        }

        public class CastomState : State
        {
            public IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>> Items;

            public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
            {
                // Only UseItemAction is filled here; BuyAndUseItemAction stays null for these
                // entries.
                return Items.Select(p =>
                {
                    var key = p.Key;
                    var value = new ItemActions();
                    value.UseItemAction = p.Value;
                    return new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(key, value);
                });
            }
        }

        public class UseBlackMarketItemState<T> : State where T : BlackMarketItemBaseContext, new()
        {
            public IEnumerable<BlackMarketItemBaseContext.Parameters> Items;

            public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
            {
                foreach (var parameters in Items)
                {
                    // Each parameter set gets its own new T configured through Set, and OnUse is
                    // bound to that instance.
                    var blackMarketItem = GetBlackMarketItem(parameters);
                    var value = new ItemActions();
                    value.UseItemAction = blackMarketItem.OnUse;
                    yield return new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(parameters, value);
                }
            }

            protected BlackMarketItemBaseContext GetBlackMarketItem(BlackMarketItemBaseContext.Parameters parameters)
            {
                var item = new T();
                item.Set(parameters);
                return item;
            }
        }

        public class BlackMarketItemState<T> : UseBlackMarketItemState<T> where T : BlackMarketItemBaseContext, new()
        {
            public override IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetItems()
            {
                foreach (var parameters in Items)
                {
                    var blackMarketItem = GetBlackMarketItem(parameters);
                    var value = new ItemActions();
                    value.UseItemAction = blackMarketItem.OnUse;
                    // Unlike the base variant, this also binds OnBuyAndUse from the same item
                    // instance.
                    value.BuyAndUseItemAction = blackMarketItem.OnBuyAndUse;
                    yield return new KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>(parameters, value);
                }
            }
        }

        public readonly StringProperty HeaderText = new StringProperty();

        public readonly StringProperty DescriptionText = new StringProperty();

        public readonly StringProperty InfoText = new StringProperty();

        public readonly ContextList<BuyAndUseItemListItemContext> Items = new ContextList<BuyAndUseItemListItemContext>();

        public BuyAndUseItemContext()
        {
        }

        protected override void Set()
        {
            HeaderText.Set(CurrentState.Header);
            DescriptionText.Set(CurrentState.Description);
            InfoText.Set(CurrentState.Info);

            var itemsParameters = CurrentState.GetItems();
            // On null the texts are already updated but Items keeps whatever rows it held before.
            if (itemsParameters == null) {
                return;
            }

            // Sorting by a bool descending puts true first, and the sort is stable, so counts [0,
            // 3, 0, 1] come out as [3, 1, 0, 0].
            var items = GetMerged(itemsParameters, CurrentState.KeySelector)
                .OrderByDescending(kv => kv.Key.Count > 0)
                .Select(kv => GetItemState(kv.Key, kv.Value.UseItemAction, kv.Value.BuyAndUseItemAction))
                .ToList();
            // With no entries LastOrDefault yields null and no row is flagged.
            var last = items.LastOrDefault();
            if (last != null)
            {
                last.IsLast = true;
            }

            Items.Set(items);
        }

        public override void ClosePopup()
        {
            Close(true);
        }

        private IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> GetMerged(
            IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>> items,
            Func<BlackMarketItemBaseContext.Parameters, int> keySelector)
        {
            if (items == null)
                return null;
            if (keySelector == null)
                return items;

            var result = new List<KeyValuePair<BlackMarketItemBaseContext.Parameters, ItemActions>>();
            // Example: two entries with counts 2 and 3 under key 7 become one entry with count 5;
            // two entries with count 0 under the same key are both kept.
            foreach (var grouping in items.GroupBy(kv => keySelector(kv.Key)))
            {
                var list = grouping.ToList();
                var sum = list.Sum(kv => kv.Key.Count);
                if (sum > 0)
                {
                    // A positive sum guarantees at least one entry with a positive count, so this
                    // finds a real entry.
                    var content = list.FirstOrDefault(kv => kv.Key.Count > 0);
                    // The sum is written onto the Parameters object itself, so the object in the
                    // state's item list carries the merged count afterwards.
                    content.Key.Count = sum;
                    result.Add(content);
                }
                else
                {
                    result.AddRange(list);
                }
            }
            return result;
        }

        private void BuyAndUse(Resources resources, Action callback)
        {
            // Asks for purchase confirmation of the given price; the callback runs on OK, and the
            // popup's deadline is passed on to the confirmation.
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(price: resources, onOkcallback: callback, deadLine: CurrentState.Deadline));
        }

        private void Execute(Action action)
        {
            // This popup is closed before the action runs.
            ClosePopup();
            action();
        }
    }
}
