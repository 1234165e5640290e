/*
 * Bind looks up either a collection's item count or a property under Path and subscribes to it;
 * each change recomputes the bool and passes it to ApplyNewValue before the base change handling.
 * Unbind drops both subscriptions and the getter, so the check falls back to false.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Turns the value at Path into a bool by CheckType and Reference and hands it to
    /// ApplyNewValue. While nothing is bound the value is false, before Invert.
    /// </summary>
    public abstract class BooleanBinding : Binding
    {
        public enum CheckTypes
        {
            Bool,
            Equal,
            Greater,
            Less,
            NotNull,
            /// <summary>
            /// True when the collection at Path has items.
            /// </summary>
            EmptyList
        }

        public CheckTypes CheckType;
        public double Reference;
        public bool Invert;

        private Property _property;
        private IContextCollection _collection;
        private Property _count;
        private Func<bool> _getter;

        private bool CheckedValue
        {
            get
            {
                var result = CheckType == CheckTypes.EmptyList
                    ? _collection != null && _collection.Count > 0
                    : _getter != null && _getter();
                return result ^ Invert;
            }
        }

        protected override void Bind()
        {
            if (CheckType == CheckTypes.EmptyList)
            {
                _collection = FindCollection(Path);
                if (_collection != null)
                {
                    _count = _collection.ItemsCount;
                    // Only the count is watched, so the value is recomputed when items are added
                    // or removed, not when an item changes.
                    Subscribe(_count);
                }
                return;
            }

            _property = FindProperty(Path);
            // The getter is rebuilt on each Bind from the current CheckType and Reference, so
            // changing either takes effect only after rebinding.
            PropertiesHelper.UpdateSubscriber(out _getter, CheckType, _property, Reference, false);
            Subscribe(_property);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            Unsubscribe(ref _count);
            _collection = null;
            _getter = null;
        }

        protected override void OnChange()
        {
            ApplyNewValue(CheckedValue);
            base.OnChange();
        }

        protected abstract void ApplyNewValue(bool newValue);
    }
}
