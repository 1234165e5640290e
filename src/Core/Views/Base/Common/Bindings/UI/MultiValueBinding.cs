/*
 * Maps the int found at Path to an entry of Values and passes it to the subclass's SetNewValue.
 * Each failure step logs and leaves the current value untouched.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.UI
{
    // THIS BINDING IS DEPRECATED! USE DICTIONARY BINDINGS INSTEAD!!!
    public abstract class MultiValueBinding<T> : Binding
    {
        /// <summary>
        /// Indexed by the int value at Path, so its order must match what that int means.
        /// </summary>
        public List<T> Values = new List<T>();

        protected abstract void SetNewValue(T newValue);

        protected override void OnChange()
        {
            if (Values.Count == 0 || Path == null || Path.Empty)
                return;

            var value = FindValueAt(Path);
            if (value == null)
            {
                // A path starting with the localizer's ignore character is allowed to be missing
                // without logging. Path.Empty was checked above, so index 0 exists.
                if (Path.ToString()[0] != Localizer.IgnoreCharacter)
                {
                    Debug.LogError("Can't find any value for " + Path + " in " + this);
                }

                return;
            }

            // The type must be exactly int. A boxed enum, long or short is rejected, even if it
            // holds a small number.
            if (value.GetType() != typeof(int))
            {
                Debug.LogError("Only int-value paths are supported");

                return;
            }

            var index = (int) value;

            if (index < 0 || index >= Values.Count)
            {
                Debug.LogError("Attempt to get invalid value for " + Path + " in " + this);

                return;
            }

            var newValue = Values[index];
            SetNewValue(newValue);

            base.OnChange();
        }
    }
}
