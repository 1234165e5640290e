using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts
{
    /// <summary>
    /// Lays out the active child widgets of this object top to bottom, in SortWidgets order, Gap.y
    /// apart. A layout marked invalid is laid out again in the next LateUpdate; OnRepostion is
    /// raised after each pass.
    /// </summary>
    public abstract class BaseLayout : MonoBehaviour
    {
        public enum UpdateType
        {
            None
        }

        public Vector2 Gap;

        /// <summary>
        /// When set, a child whose widget is fully transparent counts as hidden, like an inactive
        /// one.
        /// </summary>
        public bool ConsiderWidgetsAlpha;

        public event Action OnRepostion;

        private bool _validated;

        protected int ChildrenCount { get; set; }

        /// <summary>
        /// When true, layouts nested under this one are laid out before it.
        /// </summary>
        protected virtual bool RecursiveValidate
        {
            get { return false; }
        }

        protected void Start()
        {
            OnStarting();
            Execute();
        }

        protected void Update()
        {
            OnUpdating();
        }

        protected void LateUpdate()
        {
            if (!_validated)
            {
                Execute();
            }
        }

        protected virtual void OnStarting()
        {
        }

        protected virtual void OnUpdating()
        {
        }

        public void Execute()
        {
            if (RecursiveValidate)
            {
                foreach (var layout in GetComponentsInChildren<BaseLayout>())
                {
                    if (layout != this)
                    {
                        layout.Execute();
                    }
                }
            }

            RepositionChildren();
            _validated = true;

            if (OnRepostion != null)
            {
                OnRepostion();
            }
        }

        protected void ResetValidated(bool validated, UpdateType type)
        {
            _validated = validated;
        }

        protected virtual void RepositionChildren()
        {
            var y = 0f;
            var count = 0;
            foreach (var child in GetChildren())
            {
                child.transform.localPosition = new Vector3(0f, -y, child.transform.localPosition.z);
                y += child.height + Gap.y;
                count++;
            }
            ChildrenCount = count;
        }

        /// <summary>
        /// The shown direct children that have a widget, in SortWidgets order.
        /// </summary>
        protected IEnumerable<UIWidget> GetChildren()
        {
            var children = new List<UIWidget>();
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }

                var widget = child.GetComponent<UIWidget>();
                if (widget != null && !(ConsiderWidgetsAlpha && widget.alpha <= 0f))
                {
                    children.Add(widget);
                }
            }

            children.Sort(SortWidgets);
            return children;
        }

        protected virtual int SortWidgets(UIWidget w1, UIWidget w2)
        {
            return string.CompareOrdinal(w1.name, w2.name);
        }
    }
}
