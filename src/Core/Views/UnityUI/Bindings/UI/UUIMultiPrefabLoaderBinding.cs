/*
 * Swaps in one of several module templates picked by a bound int or bool, then asks the
 * UUIModuleLoader to load it. Bind keeps whichever typed view of the property succeeds, the int
 * first. OnChange maps that view to an index into Targets and assigns the chosen object as the
 * loader's template. It can first move that object to Position, and then calls LoadOnDemand.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.UnityUI.Common;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiPrefabLoaderBinding : Binding
    {
        public List<GameObject> Targets;
        public UUIModuleLoader Loader;
        public bool ResetPosition;
        public Vector3 Position;

        private Property<int> _index;
        private Property<bool> _boolValue;

        protected override void Bind()
        {
            var property = FindProperty(Path);
            // If neither type matches, OnChange is not subscribed.
            if (!property.TryGetProperty(out _index) && !property.TryGetProperty(out _boolValue))
            {
                return;
            }
            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _index);
            Unsubscribe(ref _boolValue);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            if (Loader == null)
            {
                throw new NullReferenceException("UUIModuleLoader == null");
            }
        }

        protected override void OnChange()
        {
            base.OnChange();
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }
            int currentIndex = GetCurrentIndex();

            // Out-of-range indexes, including negative ones, and null entries are ignored, and the
            // current module stays as it is.
            if (currentIndex >= Targets.Count || currentIndex < 0)
            {
                return;
            }
            GameObject current = Targets[currentIndex];
            if (current == null)
            {
                return;
            }
            Loader.ModuleTemplate = current;
            if (ResetPosition)
            {
                // This moves the template object itself, so the offset stays on the object in the
                // list, not only on the loaded copy.
                Loader.ModuleTemplate.transform.localPosition = Position;
            }
            Loader.LoadOnDemand(true);
        }

        protected int GetCurrentIndex()
        {
            // With neither property bound, index 0 is used.
            int index = 0;
            if (_index != null)
            {
                index = _index.Value;
            }
            else if (_boolValue != null)
            {
                // A bool maps false to 0 and true to 1, so Targets needs two entries for a bool
                // path.
                index = _boolValue.Value ? 1 : 0;
            }
            return index;
        }
    }
}
