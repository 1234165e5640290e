using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    /// <summary>
    /// Base of all bindings. Each registered path is resolved against the DataContext found up
    /// the hierarchy (the nearest one, the one "#n" levels up, or the topmost one for "##"), with
    /// the BindingMasterPath prefixes met on the way. The binding binds on Start, or earlier when a
    /// data context pushes a context to it, and binds again whenever a node on one of its paths
    /// changes.
    /// </summary>
    public abstract class BaseBinding : MonoBehaviour, IBinding
    {
        private readonly Dictionary<BindingPath, DataContext> _dataContexts = new Dictionary<BindingPath, DataContext>();
        private bool _pathsRegistered;
        private bool _bound;

        /// <summary>
        /// Raised by OnChange after a subclass has applied the new value.
        /// </summary>
        public event Action OnBindingValueProcessed;

        /// <summary>
        /// True while UpdateContext binds and applies the first values.
        /// </summary>
        protected bool ContextUpdating { get; private set; }

        #region MonoBehaviour

        protected void Awake()
        {
            OnAwake();
        }

        protected void OnEnable()
        {
            OnEnabled();
        }

        protected void Start()
        {
            OnStart();
            // A data context may already have bound this binding before its first Start.
            if (!_bound)
            {
                UpdateContext();
            }
        }

        protected void OnDestroy()
        {
            ResetContext();
            OnDestroyed();
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnDestroyed()
        {
        }

        #endregion

        #region IBinding

        public void ResetContext()
        {
            if (!_bound)
                return;

            _bound = false;
            Unbind();
        }

        /// <summary>
        /// Unbinds, resolves the paths again, binds and, unless CallOnChangeOnUpdateContext says
        /// otherwise, pushes the current values to the view.
        /// </summary>
        public void UpdateContext()
        {
            if (!_pathsRegistered)
            {
                _pathsRegistered = true;
                RegisterPaths();
            }

            ResetContext();

            ContextUpdating = true;
            try
            {
                _bound = true;
                Bind();
                if (CallOnChangeOnUpdateContext)
                {
                    OnChange();
                }
            }
            finally
            {
                ContextUpdating = false;
            }
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Whether binding pushes the current values to the view at once.
        /// </summary>
        protected virtual bool CallOnChangeOnUpdateContext
        {
            get { return true; }
        }

        protected virtual void RegisterPaths()
        {
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }

        protected virtual void OnChange()
        {
            if (OnBindingValueProcessed != null)
                OnBindingValueProcessed();
        }

        #endregion

        #region Paths

        /// <summary>
        /// Creates a missing path, sets its master paths and remembers the data context it is
        /// resolved against.
        /// </summary>
        protected void RegisterPath(ref BindingPath path)
        {
            if (path == null)
                path = new BindingPath(string.Empty);

            path.Validate();
            path.ClearMasterPaths();

            DataContext found = null;
            var level = 0;
            var ignored = 0;
            for (var node = transform; node != null; node = node.parent)
            {
                var master = node.GetComponent<BindingMasterPath>();
                if (master != null && !string.IsNullOrEmpty(master.MasterPath))
                {
                    if (ignored > 0)
                        ignored--;
                    else
                        path.AddMasterPath(master.MasterPath);
                }

                var ignore = node.GetComponent<IgnoreMasterPath>();
                if (ignore != null)
                    ignored += ignore.IgnoreCount;

                var dataContext = node.GetComponent<DataContext>();
                if (dataContext == null)
                    continue;

                found = dataContext;
                if (!path.IsMaxDepth && level >= path.Depth)
                    break;
                level++;
            }

            _dataContexts[path] = found;
        }

        protected void RegisterNotEmptyPath(BindingPath path)
        {
            if (path != null && !path.Empty)
                RegisterPath(ref path);
        }

        /// <summary>
        /// The context of the data context that the path is resolved against; null when there is
        /// none.
        /// </summary>
        protected IContext GetContext(BindingPath path)
        {
            if (path == null)
                return null;

            DataContext dataContext;
            if (!_dataContexts.TryGetValue(path, out dataContext))
            {
                RegisterPath(ref path);
                dataContext = _dataContexts[path];
            }

            return dataContext != null ? dataContext.Context : null;
        }

        #endregion

        #region Lookup

        protected Property FindProperty(BindingPath path)
        {
            var context = GetContext(path);
            if (context == null || path.Empty)
                return null;

            try
            {
                return context.FindProperty(path, this);
            }
            catch (ContextHelper.NotFoundException)
            {
                return null;
            }
        }

        protected Property<T> FindProperty<T>(BindingPath path)
        {
            Property<T> result;
            PropertiesHelper.TryGetProperty(FindProperty(path), out result);
            return result;
        }

        protected object FindValueAt(BindingPath path)
        {
            var property = FindProperty(path);
            return property != null ? property.GetRawValue() : null;
        }

        protected Delegate FindCommand(BindingPath path)
        {
            var context = GetContext(path);
            if (context == null || path.Empty)
                return null;

            try
            {
                return context.FindCommand(path, this);
            }
            catch (ContextHelper.NotFoundException)
            {
                return null;
            }
        }

        protected IContextCollection FindCollection(BindingPath path)
        {
            var context = GetContext(path);
            if (context == null || path.Empty)
                return null;

            try
            {
                return context.FindCollection(path, this);
            }
            catch (ContextHelper.NotFoundException)
            {
                return null;
            }
        }

        #endregion

        #region Subscription

        protected void Subscribe(Property property)
        {
            if (property != null)
                property.OnChange += OnChange;
        }

        protected void Unsubscribe<T>(ref T property) where T : Property
        {
            if (property == null)
                return;

            property.OnChange -= OnChange;
            property = null;
        }

        #endregion
    }
}
