/*
 * Keeps an ordered list of view contexts in step with a sequence of data items and reports each
 * change as typed and untyped batches. InternalSet reuses existing contexts by position: it
 * updates, appends or trims the tail, and can sort afterwards. InternalAdd only appends. Added
 * contexts are enabled before the Added events fire. Removed contexts are disabled, reported, then
 * pooled in _cache so that GetTContext can reuse them before calling a creator. The nested
 * SetterAs struct chooses the creator and updater delegates that drive both paths. A _running flag
 * drops any Set or Add call that arrives while another is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SuppressMessageAttribute = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay;



namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    /// <summary>
    /// Contexts are held by position, so the data order decides which context each item updates,
    /// unless a comparer is set.
    /// </summary>
    public class ContextList<TContext> : ContextList, IEnumerable<TContext> where TContext : class, IContext
    {
        /// <summary>
        /// Makes a fresh context when the pool is empty.
        /// </summary>
        public delegate TContext CreatorDelegate();

        /// <summary>
        /// Fills a context from one data item. It may return a different instance, which then takes
        /// that slot in the list.
        /// </summary>
        public delegate TDContext UpdaterDelegate<TDContext, in TData>(TDContext cx, TData data) where TDContext : TContext;

        /// <summary>
        /// Same as UpdaterDelegate, with a UserReadGuard passed to the context as well.
        /// </summary>
        public delegate TDContext UpdaterDelegate2<TDContext, in TData>(TDContext cx, UserReadGuard user, TData data) where TDContext : TContext;

        public delegate void ChangedDelegateT(SmartIEnumerable<TContext> changed);

        /// <summary>
        /// The live contents. Enumeration, Count and the indexer all read this list.
        /// </summary>
        private readonly List<TContext> _list = new List<TContext>();


        /// <summary>
        /// Pool of removed contexts, already disabled. PurgeRemoving fills it and GetTContext takes
        /// from its end.
        /// </summary>
        [CanBeNull]
        private List<TContext> _cache;

        /// <summary>
        /// The next three lists hold pending batches. Each is filled during one Set or Add,
        /// reported by its Purge method, then cleared.
        /// </summary>
        [CanBeNull]
        private List<TContext> _removing;

        [CanBeNull]
        private List<TContext> _adding;

        [CanBeNull]
        private List<TContext> _updating;

        /// <summary>
        /// When set, InternalSet sorts the list with it after every sync. InternalAdd never sorts.
        /// </summary>
        [CanBeNull]
        private Comparison<TContext> _comparison;


        /// <summary>
        /// Guards against re-entry. A Set or Add made from inside a change handler returns without
        /// doing anything.
        /// </summary>
        private bool _running;

        private ChangedDelegateT _updated;
        private ChangedDelegateT _added;
        private ChangedDelegateT _removed;


        public event ChangedDelegateT UpdatedT
        {
            // Synchronized accessors take a lock on this instance, so subscribing from several
            // threads cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)] add { _updated += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { _updated -= value; }
        }

        public event ChangedDelegateT AddedT
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add { _added += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { _added -= value; }
        }

        public event ChangedDelegateT RemovedT
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add { _removed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { _removed -= value; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Wraps the live list in a read-only view, so later changes show through it.
        /// </summary>
        [NotNull]
        public ReadOnlyCollection<TContext> List { get { return _list.AsReadOnly(); } }


        public override int Count
        {
            get { return _list.Count; }
        }

        [CanBeNull]
        public override IContext this[int index]
        {
            get { return index < 0 || index >= _list.Count ? null : _list[index]; }
        }

        /// <summary>
        /// Appends one context per data item, each taken from the pool or made by the creator, then
        /// reports all of them as one Added batch. Existing contexts are not touched.
        /// </summary>
        private void InternalAdd<TData>(IEnumerable<TData> datas, CreatorDelegate creator, UpdaterDelegate<TContext, TData> updater)
        {
            if (_running)
                return;
            _running = true;

            // Null data is a no-op. The flag must be reset here as well, or every later call would
            // be ignored.
            if (datas == null)
            {
                _running = false;
                return;
            }

            foreach(var data in datas)
            {
                var cx = GetTContext(creator);
                cx = UpdateContext(cx, data, updater);

                AddToList(ref _adding, cx);
                _list.Add(cx);
            }

            PurgeAdding();

            CountProperty.Set(_list.Count);
            _running = false;
        }


        /// <summary>
        /// Matches the list to the data by position. Example: with 3 contexts and 5 items, slots 0
        /// to 2 are updated and 2 contexts are appended. With 3 contexts and 2 items, slots 0 and 1
        /// are updated and the last context is removed.
        /// </summary>
        private void InternalSet<TData>(IEnumerable<TData> datas, CreatorDelegate creator, UpdaterDelegate<TContext, TData> updater)
        {
            if (_running)
                return;
            _running = true;

            // Null data means empty: every context is removed and reported.
            if (datas == null)
            {
                Clear();
                CountProperty.Set(_list.Count);
                _running = false;
                return;
            }

            var i = 0;
            foreach (var data in datas)
            {
                if (i >= _list.Count)
                {
                    var cx = GetTContext(creator);
                    cx = UpdateContext(cx, data, updater);

                    AddToList(ref _adding, cx);
                    _list.Add(cx);
                }
                else
                {
                    // The updater may replace the context with a new instance. The new one is
                    // stored, and it is the one reported as updated.
                    _list[i] = UpdateContext(_list[i], data, updater);
                    AddToList(ref _updating, _list[i]);
                }
                ++i;
            }

            int count;
            // Removes from the tail one at a time until the list length equals the number of data
            // items consumed.
            while ((count = _list.Count) > i)
            {
                AddToList(ref _removing, _list[count - 1]);
                _list.RemoveAt(count - 1);
            }

            // Sorting comes after updates and additions, so the final order follows the comparer
            // and not the data order.
            if (_comparison != null)
                _list.Sort(_comparison);
            
            // Batches are reported in a fixed order: added, then updated, then removed. Count is
            // published only after all three.
            PurgeAdding();
            PurgeUpdating();
            PurgeRemoving();
            CountProperty.Set(_list.Count);
            _running = false;
        }

        /// <summary>
        /// Removes, disables and pools every context, and reports them as one batch. This path does
        /// not check _running.
        /// </summary>
        public void Clear()
        {
            AddToList(ref _removing, _list);
            _list.Clear();
            PurgeRemoving();
            CountProperty.Set(_list.Count);
        }

        private TContext UpdateContext<TData>(TContext cx, TData data, UpdaterDelegate<TContext, TData> updater)
        {
            return updater(cx, data);
        }


        protected void RaiseUpdatedT(SmartIEnumerable<TContext> updated)
        {
            RaiseT(_updated, updated);
        }

        protected void RaiseAddedT(SmartIEnumerable<TContext> added)
        {
            RaiseT(_added, added);
        }

        protected void RaiseRemovedT(SmartIEnumerable<TContext> removed)
        {
            RaiseT(_removed, removed);
        }

        /// <summary>
        /// Does nothing when the event has no subscribers.
        /// </summary>
        private static void RaiseT(ChangedDelegateT e, SmartIEnumerable<TContext> contexts)
        {
            if (e != null)
                e(contexts);
        }


        public IEnumerator<TContext> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        protected override IEnumerable<IContext> GetContexts()
        {
            return AsIEnumerable(_list);
        }

        /// <summary>
        /// Creates the given batch list the first time it is needed.
        /// </summary>
        private static void InitList(ref List<TContext> list)
        {
            if (list == null)
                list = new List<TContext>();
        }

        private static void AddToList(ref List<TContext> list, TContext cx)
        {
            InitList(ref list);

            list.Add(cx);
        }

        private static void AddToList(ref List<TContext> list, IEnumerable<TContext> cxs)
        {
            InitList(ref list);

            list.AddRange(cxs);
        }

        /// <summary>
        /// Disables each removed context before the events fire, so handlers see it already
        /// inactive. After the events it moves the contexts into the pool.
        /// </summary>
        private void PurgeRemoving()
        {
            InitList(ref _removing);

            if (_removing.Count == 0)
                return;


            foreach (var x in _removing)
            {
                x.Disable();
            }

            RaiseRemovedT(SmartIEnumerable.Make(_removing));
            RaiseRemoved(new SmartIEnumerable<IContext>(AsIEnumerable(_removing)));

            _cache.AddRange(_removing);
            _removing.Clear();
        }

        /// <summary>
        /// Enables new contexts before the events fire, so handlers receive active contexts.
        /// </summary>
        private void PurgeAdding()
        {
            InitList(ref _adding);

            if (_adding.Count == 0)
                return;


            foreach (var x in _adding)
            {
                x.Enable();
            }

            RaiseAddedT(SmartIEnumerable.Make(_adding));
            RaiseAdded(new SmartIEnumerable<IContext>(AsIEnumerable(_adding)));
            
            _adding.Clear();
        }

        /// <summary>
        /// Updated contexts stay active. This only reports them.
        /// </summary>
        private void PurgeUpdating()
        {
            InitList(ref _updating);

            if (_updating.Count == 0)
                return;

            RaiseUpdatedT(SmartIEnumerable.Make(_updating));
            RaiseUpdated(new SmartIEnumerable<IContext>(AsIEnumerable(_updating)));

            _updating.Clear();
        }

        /// <summary>
        /// Takes the most recently pooled context (LIFO), which can be of a different derived type
        /// than the caller wants. The updaters handle that case.
        /// </summary>
        private TContext GetTContext(CreatorDelegate creator)
        {
            InitList(ref _cache);

            if (_cache.Count == 0)
                return creator();

            var i = _cache.Count - 1;
            var cx = _cache[i];
            _cache.RemoveAt(i);

            return cx;
        }


        /// <summary>
        /// Lazy cast, evaluated when the consumer enumerates it.
        /// </summary>
        private static IEnumerable<IContext> AsIEnumerable(IEnumerable<TContext> list)
        {
            return list.Select(c => (IContext)c);
        }


        /// <summary>
        /// The comparer takes effect at the next InternalSet. The current order is not re-sorted
        /// now.
        /// </summary>
        public void SetComparer(Comparison<TContext> comparison)
        {
            _comparison = comparison;
        }

        public void ResetComparer()
        {
            _comparison = null;
        }


        /// <summary>
        /// Binds a list to a data sequence so the caller only has to pick the concrete context type
        /// and, if needed, a custom creator, updater or user.
        /// </summary>
        public struct SetterAs<TData>
        {
            private readonly ContextList<TContext> _list;
            private readonly IEnumerable<TData> _data;



            public SetterAs(ContextList<TContext> list, IEnumerable<TData> data)
            {
                _list = list;
                _data = data;
            }

            /// <summary>
            /// Defaults: contexts are made with new TDContext() and filled through
            /// ISettableContext.Set.
            /// </summary>
            public void Set<TDContext>() where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                _list.InternalSet(_data, CreateContext<TDContext>, Updater<TDContext>);
            }

            [SuppressMessage("ReSharper", "ParameterHidesMember")]
            public void Set<TDContext>(CreatorDelegate creator) where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                // Custom delegates are checked up front, before the list is changed.
                if (creator == null) throw new ArgumentNullException("creator");

                _list.InternalSet(_data, creator, Updater<TDContext>);
            }

            [SuppressMessage("ReSharper", "ParameterHidesMember")]
            public void Set<TDContext>(CreatorDelegate creator, UpdaterDelegate<TDContext, TData> updater)
                where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                if (creator == null) throw new ArgumentNullException("creator");
                if (updater == null) throw new ArgumentNullException("updater");

                // The stub adapts an updater for TDContext to the TContext-based signature that
                // InternalSet expects.
                _list.InternalSet(_data, creator, new UpdaterStub<TDContext>(updater).Stub);
            }


            /// <summary>
            /// The user is captured once in the stub and passed to every context filled during this
            /// call.
            /// </summary>
            public void Set<TDContext>([NotNull]UserReadGuard user)
                where TDContext : class, ISettableContext2<TData>, TContext, new()
            {
                _list.InternalSet(_data, CreateContext2<TDContext>, new UpdaterStub2<TDContext>(Updater2, user).Stub);
            }

            [SuppressMessage("ReSharper", "ParameterHidesMember")]
            public void Set<TDContext>(UserReadGuard user, CreatorDelegate creator)
                where TDContext : class, ISettableContext2<TData>, TContext, new()
            {
                if (creator == null) throw new ArgumentNullException("creator");

                _list.InternalSet(_data, creator, new UpdaterStub2<TDContext>(Updater2, user).Stub);
            }

            [SuppressMessage("ReSharper", "ParameterHidesMember")]
            public void Set<TDContext>(UserReadGuard user, CreatorDelegate creator, UpdaterDelegate2<TDContext, TData> updater)
                where TDContext : class, ISettableContext2<TData>, TContext, new()
            {
                if (creator == null) throw new ArgumentNullException("creator");
                if (updater == null) throw new ArgumentNullException("updater");

                _list.InternalSet(_data, creator, new UpdaterStub2<TDContext>(updater, user).Stub);
            }


            /// <summary>
            /// The Add overloads append without updating or removing existing contexts.
            /// </summary>
            public void Add<TDContext>() where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                _list.InternalAdd(_data, CreateContext<TDContext>, Updater<TDContext>);
            }

            [SuppressMessage("ReSharper", "ParameterHidesMember")]
            public void Add<TDContext>(CreatorDelegate creator) where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                if (creator == null) throw new ArgumentNullException("creator");

                _list.InternalAdd(_data, creator, Updater<TDContext>);
            }


            public void Add<TDContext>([NotNull] UserReadGuard user)
                where TDContext : class, ISettableContext2<TData>, TContext, new()
            {
                _list.InternalAdd(_data, CreateContext2<TDContext>, new UpdaterStub2<TDContext>(Updater2, user).Stub);
            }


            private static TContext CreateContext<TDContext>() where TDContext : ISettableContext<TData>, TContext, new()
            {
                return new TDContext();
            }

            private static TContext CreateContext2<TDContext>() where TDContext : ISettableContext2<TData>, TContext, new()
            {
                return new TDContext();
            }

            /// <summary>
            /// If the given context is not a TDContext (for example a pooled context of another
            /// type), a new TDContext replaces it. The old one is disabled and the new one enabled
            /// before Set is called.
            /// </summary>
            private static TContext Updater<TDContext>(TContext cx, TData data) where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                var typedCx = cx as TDContext ?? new TDContext();

                if (typedCx != cx)
                {
                    cx.Disable();
                    typedCx.Enable();
                }
                
                typedCx.Set(data);
                return typedCx;
            }

            /// <summary>
            /// Applies the same type check as Updater, then hands the context to the caller's
            /// updater. Whatever that updater returns is stored in the list.
            /// </summary>
            private class UpdaterStub<TDContext> where TDContext : class, ISettableContext<TData>, TContext, new()
            {
                private readonly UpdaterDelegate<TDContext, TData> _updater;


                public UpdaterStub(UpdaterDelegate<TDContext, TData> updater)
                {
                    _updater = updater;
                }

                public TContext Stub(TContext cx, TData data)
                {
                    var typedCx = cx as TDContext ?? new TDContext();

                    if (typedCx != cx)
                    {
                        cx.Disable();
                        typedCx.Enable();
                    }
                    
                    return _updater(typedCx, data);
                }
            }


            /// <summary>
            /// Same as UpdaterStub, but it also supplies the captured user to the updater.
            /// </summary>
            private class UpdaterStub2<TDContext> where TDContext : class, ISettableContext2<TData>, TContext, new()
            {
                private readonly UpdaterDelegate2<TDContext, TData> _updater;
                private readonly UserReadGuard _user;

                public UpdaterStub2(UpdaterDelegate2<TDContext, TData> updater, [NotNull]  UserReadGuard user)
                {
                    _updater = updater;
                    _user = user;
                }

                public TContext Stub(TContext cx, TData data)
                {
                    var typedCx = cx as TDContext ?? new TDContext();

                    if (typedCx != cx)
                    {
                        cx.Disable();
                        typedCx.Enable();
                    }
                    
                    return _updater(typedCx, _user, data);
                }
            }

            /// <summary>
            /// Default two-argument fill. It returns the same instance it was given.
            /// </summary>
            private static TDContext Updater2<TDContext>(TDContext cx, UserReadGuard user, TData data)
                where TDContext : TContext, ISettableContext2<TData>
            {
                cx.Set(user, data);
                return cx;
            }
        }
    }
}
