/*
 * A list item's data context that skips reassigning an unchanged context unless bindings are
 * forced to update, and rebuilds its RectTransform layout right after each context change.
 */
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.Base.Common.Bindings.Collections
{
    public class ItemDataContext : VariableDataContext
    {
        public bool ForceBindingsUpdate;
        protected override bool UpdateBindingsOnContextUpdate
        {
            get { return ForceBindingsUpdate; }
        }

        public int Index { get; set; }
        private bool _contextDirty;

        private RectTransform _target;

        protected void Awake()
        {
            _target = GetComponent<RectTransform>();
        }
        
        public override void SetContext(IContext c)
        {
            SetContext(c, UpdateBindingsOnContextUpdate);
        }

        public void SetContext(IContext c, bool force)
        {
            // Assigning the same context without force does nothing, so an unchanged item causes
            // no rebinding or layout work.
            if (Context == c && !force) return;

            Context = c;
            UpdateContext();

            if (_target != null)
            {
                // Rebuilds the layout at once so sizes reflect the new content in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_target);
            }
        }

        /// <summary>
        /// Applies a deferred context update when the object is enabled again, if one was flagged.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_contextDirty)
            {
                UpdateContext();
                _contextDirty = false;
            }
        }
    }
}
