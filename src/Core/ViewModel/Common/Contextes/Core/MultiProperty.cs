/*
 * Base for a property that holds a fixed number of values behind one change notification. The
 * constructor fixes the size, and the index check is done here once, so subclasses only implement
 * GetRawValueImpl for valid indexes.
 */
using System;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public abstract class MultiProperty : Property
    {
        public readonly int Count;

        protected abstract object GetRawValueImpl(int index);

        protected MultiProperty(int count)
        {
            // A size of zero or less is rejected, so index 0 always exists for the parameterless
            // GetRawValue.
            if (count <= 0)
                throw new ArgumentException("Incorrect capacity", "count");
            Count = count;
        }

        public object GetRawValue(int index)
        {
            if (index < 0 || index >= Count)
                throw new IndexOutOfRangeException();

            return GetRawValueImpl(index);
        }

        /// <summary>
        /// Sealed, so the single-value view of a MultiProperty is always its first slot.
        /// </summary>
        public sealed override object GetRawValue()
        {
            return GetRawValue(0);
        }
    }
}
