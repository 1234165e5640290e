/*
 * Base for map item components that show one entry of a StoryMapItemContext list taken from a
 * StoryMapView's context. Subclasses choose the list through GetContext. SetView stores the view
 * and index, writes the 1-based number into the text meshes, then calls SetContext. While the
 * component is enabled, SetContext also runs whenever the context raises Initialized. SetContext
 * hides the object when the index falls outside the list and passes the matching item on
 * otherwise.
 */
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using System.Collections.ObjectModel;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;

namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Assets.Core.Views.Base.Common.Bindings.Core;

    using UnityEngine;

    /// <summary>
    /// Base class for local context in side missions admiral map. 
    /// It's needed for translating map related data to UI controls: dots in map, quests window, dragged control
    /// </summary>
    public abstract class StoryMapItemDataContext : VariableDataContext
    {
        /// <summary>
        /// Index into the 'List{StoryMapItemContext}'
        /// </summary>
        public int ItemIndex;

        /// <summary>
        /// Number marker on character representation.
        /// </summary>
        public TextMesh[] TextMeshes;

        /// <summary>
        /// Drag handler to become draggable.
        /// </summary>
        public DragHandler Handler;

        /// <summary>
        /// The story map view.
        /// </summary>
        protected StoryMapView View;

        #region Methods
        /// <summary>
        /// Chooses which list of the parent context this item indexes into.
        /// </summary>
        protected abstract ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext);

        /// <summary>
        /// Fills only fields that are empty, so assignments made in the inspector are kept.
        /// </summary>
        public virtual void Reset()
        {
            if (TextMeshes.Length == 0)
            {
                TextMeshes = GetComponentsInChildren<TextMesh>();
            }

            if (!Handler)
            {
                Handler = GetComponentInChildren<DragHandler>();
            }
        }

        public virtual void SetView(StoryMapView storyMapView, int? itemIndex)
        {
            View = storyMapView;

            // A null index hides the item and keeps the previous ItemIndex.
            if (itemIndex == null)
            {
                gameObject.SetActive(false);
                return;
            }

            ItemIndex = (int)itemIndex;

            if (TextMeshes.Length > 0)
            {
                foreach (var textMesh in TextMeshes)
                {
                    // The marker is 1-based, so ItemIndex 0 displays "1".
                    textMesh.text = (ItemIndex + 1).ToString(CultureInfo.InvariantCulture);
                }
            }

            SetContext();
        }

        /// <summary>
        /// The subscription happens only if a view with a context is already set when the component
        /// is enabled.
        /// </summary>
        public void OnEnable()
        {
            if (View == null || View.Context == null)
            {
                return;
            }

            View.Context.Initialized += SetContext;
        }

        protected void OnDisable()
        {
            if (View == null || View.Context == null)
            {
                return;
            }

            View.Context.Initialized -= SetContext;
        }

        protected void SetContext()
        {
            if (View == null || View.Context == null)
            {
                return;
            }
            var context = GetContext(View.Context);
            // With three items, ItemIndex 3 or -1 hides the object.
            if (ItemIndex >= context.Count || ItemIndex < 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                SetContext(context[ItemIndex]);
            }
        }

        #endregion
    }
}
