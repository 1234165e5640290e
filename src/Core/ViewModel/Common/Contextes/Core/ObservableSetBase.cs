using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Core.Model.Gameplay.Misc;
using JetBrains.Annotations;


namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Base for keyed sets of contexts. It holds the key-to-context map, raises a single Changed
    /// event that carries the added and removed batches, and enables or disables every current
    /// context on request.
    /// </summary>
    [PublicAPI]
    public abstract class ObservableSetBase<TContext> where TContext : class, IContext
    {
        public delegate void ChangedDelegate(IEnumerable<TContext> added, IEnumerable<TContext> removed);

        private ChangedDelegate _changed;

        /// <summary>
        /// Subclasses fill this map. Each entry's key is the one the subclass assigned to that
        /// context.
        /// </summary>
        protected readonly Dictionary<MapId, IContext> _contexts = new Dictionary<MapId, IContext>();

        public event ChangedDelegate Changed
        {
            // Synchronized accessors lock on this instance while handlers are combined or removed.
            [MethodImpl(MethodImplOptions.Synchronized)] add { _changed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { _changed -= value; }
        }

        public IEnumerable<TContext> Contexts
        {
            // Casts lazily on enumeration, so a context that is not a TContext fails only when
            // reached.
            get { return _contexts.Values.Cast<TContext>(); }
        }

        public int Count
        {
            get { return _contexts.Count; }
        }

        protected void Raise(IEnumerable<TContext> added, IEnumerable<TContext> removed)
        {
            if (_changed != null)
                _changed.Invoke(added, removed);
        }

        public void EnableChildren()
        {
            foreach (var p in Contexts)
            {
                p.Enable();
            }
        }

        public void DisableChildren()
        {
            foreach (var p in Contexts)
            {
                p.Disable();
            }
        }

        /// <summary>
        /// Disables the current contexts, then forgets them. No Changed event is raised.
        /// </summary>
        public virtual void Clear()
        {
            DisableChildren();
            _contexts.Clear();
        }
    }
}
