/*
 * Moves one object from Targets to the top of its parent's sibling order, using the bound value as
 * an index. The bound property may be an int, used as the index directly, or a bool, where false
 * picks the first target and true picks the second. The last object moved is remembered so that
 * repeated changes to the same index do not reorder again, and Unbind forgets it.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.UI
{
    public class FirstSiblingBinding : Binding
    {
        public List<GameObject> Targets;

        private Property<int> _index;
        private Property<bool> _boolValue;

        private GameObject _repositionedGameObject;

        protected override void Bind()
        {
            var property = FindProperty(Path);

            // The int type is tried first, and the bool lookup runs only if that fails. When
            // neither matches, OnChange is never subscribed.
            if (!property.TryGetProperty(out _index) && !property.TryGetProperty(out _boolValue))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            _repositionedGameObject = null;

            Unsubscribe(ref _index);
            Unsubscribe(ref _boolValue);
        }

        protected override void OnChange()
        {
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }

            var currentIndex = GetCurrentIndex();
            // Out-of-range indexes do nothing. For example, a bool true with a single target gives
            // index 1 and is ignored.
            if (currentIndex < 0 || currentIndex >= Targets.Count)
            {
                return;
            }

            ApplyValue(Targets[currentIndex]);

            base.OnChange();

            return;
        }

        private void ApplyValue(GameObject go)
        {
            // Equal to the last object moved means nothing changes, even if another script has
            // reordered siblings since then.
            if (go == null || go.Equals(_repositionedGameObject))
            {
                return;
            }

            _repositionedGameObject = go;

            go.transform.SetAsFirstSibling();
        }

        protected int GetCurrentIndex()
        {
            // Falls back to 0 when no property is bound.
            var result = 0;

            if (_index != null)
            {
                result = _index.Value;
            }
            else if (_boolValue != null)
            {
                result = !_boolValue.Value ? 0 : 1;
            }

            return result;
        }
    }
}
