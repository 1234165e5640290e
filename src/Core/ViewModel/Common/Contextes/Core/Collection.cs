using System;
using System.Collections.Generic;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// List of child contexts that reports each change by position, for views that keep one item
    /// per position.
    /// </summary>
    public abstract class Collection : ContextList
    {
        public delegate void ItemsChanged();

        /// <summary>
        /// An item was put at the position; later items moved up one.
        /// </summary>
        public event Action<int, Context> OnItemInsert;

        /// <summary>
        /// The item at the position was taken out; later items moved down one.
        /// </summary>
        public event Action<int> OnItemRemove;

        public event Action OnItemsClear;

        /// <summary>
        /// Items were put in a row starting at the position.
        /// </summary>
        public event Action<int, IEnumerable<IContext>> OnItemsRangeInsert;

        public abstract Context GetBaseItem(int index);

        /// <summary>
        /// An index outside the collection gives null, as in ContextList.
        /// </summary>
        public override IContext this[int index]
        {
            get { return index < 0 || index >= Count ? null : GetBaseItem(index); }
        }

        protected void RaiseItemInsert(int position, Context item)
        {
            if (OnItemInsert != null)
                OnItemInsert(position, item);
            RaiseItemsChanged();
        }

        protected void RaiseItemRemove(int position)
        {
            if (OnItemRemove != null)
                OnItemRemove(position);
            RaiseItemsChanged();
        }

        protected void RaiseItemsClear()
        {
            if (OnItemsClear != null)
                OnItemsClear();
            RaiseItemsChanged();
        }

        protected void RaiseItemsRangeInsert(int position, IEnumerable<IContext> items)
        {
            if (OnItemsRangeInsert != null)
                OnItemsRangeInsert(position, items);
            RaiseItemsChanged();
        }
    }
}
