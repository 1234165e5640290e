using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    /// <summary>
    /// Base for components that give the children of this object one layout size, worked out by
    /// GetCachedSize. The children are collected on enable through InitItem, and OnCachedSizeChanged
    /// is raised whenever the size changes once the component has started.
    /// </summary>
    public abstract class UUILayoutElementSizeSetter : MonoBehaviour
    {
        public enum ParameterType
        {
            MinHeight,
            MinWidth,
            PreferredHeight,
            PreferredWidth
        }

        public ParameterType Parameter;

        protected readonly List<GameObject> Objects = new List<GameObject>();

        private Vector2 _cachedSize;

        protected event Action OnCachedSizeChanged;

        protected bool Initialized { get; private set; }

        protected Vector2 CachedSize
        {
            get { return _cachedSize; }
            set
            {
                if (_cachedSize == value)
                {
                    return;
                }

                _cachedSize = value;
                if (OnCachedSizeChanged != null)
                {
                    OnCachedSizeChanged();
                }
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
            foreach (Transform child in transform)
            {
                InitItem(child.gameObject);
            }
        }

        protected virtual void Start()
        {
            Initialized = true;
            CachedSize = GetCachedSize();
        }

        protected virtual void OnDisable()
        {
        }

        protected abstract Vector2 GetCachedSize();

        protected abstract void InitItem(GameObject go);
    }
}
