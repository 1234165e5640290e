/*
 * Base for observable values that expose their current value and its type without generics. A
 * change raises OnChange, then runs each registered binding once. The dependency list is emptied
 * before the calls, so each binding has to register again to hear the next change.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;


namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    [PublicAPI]
    public abstract class Property : IDynamicContext
    {
        [MustUseReturnValueAttribute]
        public abstract object GetRawValue();
        public abstract Type GetNestedType();

        private readonly List<IBinding> _dependencies = new List<IBinding>();

        public event Action OnChange;

        protected void OnValueChanged()
        {
            if (OnChange != null)
                OnChange();

            // The list is copied and cleared before the calls, so a binding that registers itself
            // again during UpdateContext goes into a fresh list and does not change the one being
            // iterated.
            var length = _dependencies.Count;
            if (length == 0)
                return;

            var dependsCache = _dependencies.ToArray();
            _dependencies.Clear();

            foreach (var context in dependsCache)
            {
                try
                {
                    if (context != null)
                        context.UpdateContext();
                }

                catch (UnityEngine.MissingReferenceException)
                {
                }
            }
        }

        /// <summary>
        /// Null is ignored, and a binding already in the list is not added twice, so it is updated
        /// at most once per change.
        /// </summary>
        public void AddBindingDependency(IBinding binding)
        {
            if (binding == null)
                return;
            if (_dependencies.Contains(binding))
                return;
            _dependencies.Add(binding);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", GetNestedType(), GetRawValue());
        }
    }
}
