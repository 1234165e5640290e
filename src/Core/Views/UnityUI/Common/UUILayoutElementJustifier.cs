/*
 * Gives the children of a horizontal layout group equal widths that fill its rect. GetCachedSize
 * divides the free width among the entries in Objects, and InitItem writes that size into each
 * child's LayoutElement according to Parameter. While enabled, a cached size change runs
 * InitObjects and then Updatelayout, and a change in this rect's dimensions recomputes the cached
 * size.
 */
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.UnityUI.Common.Layouts;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common
{
    [RequireComponent(typeof (HorizontalLayoutGroup))]
    public class UUILayoutElementJustifier : UUILayoutElementSizeSetter
    {
        public HorizontalLayoutGroup Layout;
        private RectTransform _rectTransform;

        protected override void Awake()
        {
            base.Awake();
            if (Layout == null)
                Layout = gameObject.GetComponent<HorizontalLayoutGroup>();
            _rectTransform = Layout.gameObject.GetComponent<RectTransform>();
        }

        protected override void OnEnable()
        {
            Objects.Clear();
            base.OnEnable();
            // Both handlers are removed in OnDisable, so enable and disable cycles do not stack
            // them; InitObjects is subscribed first, so it runs first.
            OnCachedSizeChanged += InitObjects;
            OnCachedSizeChanged += Updatelayout;
        }

        protected override void Start()
        {
            base.Start();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            OnCachedSizeChanged -= InitObjects;
            OnCachedSizeChanged -= Updatelayout;
        }

        protected override Vector2 GetCachedSize()
        {
            if (Objects.IsNullOrEmpty())
                return new Vector2();

            // Example: width 500, padding 10 and 10, spacing 20 and 4 objects give (500 - 20 - 60)
            // / 4 = 105 per object; the height is the full rect height.
            var value = (_rectTransform.rect.size.x - Layout.padding.left -
                         Layout.padding.right - Layout.spacing*(Objects.Count - 1))/Objects.Count;
            // Clamped so that padding and spacing wider than the rect yield zero rather than a
            // negative size.
            if (value < 0)
                value = 0;
            return new Vector2(value, _rectTransform.rect.size.y);
        }

        protected override void InitItem(GameObject go)
        {
            // Before Initialized, or for an object not yet recorded (matched by instance ID), the
            // call only adds it to Objects; sizes are written only for recorded objects once
            // Initialized.
            if (!Initialized || Objects.FirstOrDefault(o => o.GetInstanceID() == go.GetInstanceID()) == null)
            {
                Objects.Add(go);
                return;
            }
            var layout = go.GetComponent<LayoutElement>();
            if (layout == null)
                return;

            switch (Parameter)
            {
                case ParameterType.MinHeight:
                    layout.minHeight = CachedSize.y;
                    break;
                case ParameterType.MinWidth:
                    layout.minWidth = CachedSize.x;
                    layout.preferredWidth = CachedSize.x;
                    break;
                case ParameterType.PreferredHeight:
                    layout.preferredHeight = CachedSize.y;
                    break;
                case ParameterType.PreferredWidth:
                    layout.preferredWidth = CachedSize.x;
                    break;
            }
        }


       ////  called when the rect transform has changed
        protected void OnRectTransformDimensionsChange()
        {
            CachedSize = GetCachedSize();
        }

        protected void InitObjects()
        {
            if (Objects.Count == 0 || !Initialized)
                return;
            for (var i = 0; i < Objects.Count; i++)
            {
                InitItem(Objects[i]);
            }
            // Rebuilds at once so the new sizes take effect this frame, whereas Updatelayout only
            // marks the layout for a later rebuild.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }


        private void Updatelayout()
        {
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
        }
    }
}
