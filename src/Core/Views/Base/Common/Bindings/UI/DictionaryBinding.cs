using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.UI
{
    /// <summary>
    /// Maps the value at Path to Values[i] of the first Keys[i] equal to it and hands that to
    /// SetNewValue. The bound value is converted to TKey, so an enum property can be keyed by int.
    /// A value without a key applies nothing.
    /// </summary>
    public abstract class DictionaryBinding<TKey, TValue> : Binding
    {
        public List<TKey> Keys = new List<TKey>();
        public List<TValue> Values = new List<TValue>();

        private Property _property;

        protected override void Bind()
        {
            _property = FindProperty(Path);
            Subscribe(_property);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void OnChange()
        {
            if (_property == null)
                return;

            var raw = _property.GetRawValue();
            if (raw == null)
                return;

            var key = raw is TKey ? (TKey) raw : (TKey) Convert.ChangeType(raw, typeof(TKey));
            var index = Keys.IndexOf(key);
            if (index < 0 || index >= Values.Count)
            {
                Debug.LogWarning("No value for key " + key + " in " + this);
                return;
            }

            SetNewValue(Values[index]);
            base.OnChange();
        }

        protected abstract void SetNewValue(TValue value);
    }
}
