/*
 * Keeps one context per distinct key, in step with a set of values, with the key taken from each
 * value by the adapter. Set keeps contexts whose key is still present and updates them in place. A
 * context whose key disappeared is re-keyed for a new value when possible, so it is neither added
 * nor removed. Only the contexts still left over are reported as removed, then disabled and pooled
 * for FetchContext. New contexts are enabled before the Changed event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc;
using JetBrains.Annotations;


namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    [PublicAPI]
    public class ObservableSet<TContext, TValue> : ObservableSetBase<TContext>, IObservableSet where TContext : class, IContext, ISettableContext<TValue>, IKeyAdapter, new() where TValue : class
    {
        /// <summary>
        /// Scratch lists for one Set call, cleared at the end of it.
        /// </summary>
        private readonly List<IContext> _contextsToDelete = new List<IContext>();
        private readonly List<IContext> _contextsToAdd = new List<IContext>();
        private readonly List<TValue> _missingValues = new List<TValue>();

        private readonly Func<TValue, MapId> _valAdapter;
        private readonly Func<TContext> _fabric;
        /// <summary>
        /// Disabled contexts kept for reuse by FetchContext.
        /// </summary>
        private readonly List<IContext> _cache = new List<IContext>();

        public ObservableSet(Func<TValue, MapId> valueAdapter, Func<TContext> fabric)
        {
            _valAdapter = valueAdapter;
            _fabric = fabric;
        }

        public ObservableSet(Func<TValue, MapId> valueAdapter)
        {
            _valAdapter = valueAdapter;
            _fabric = () => new TContext();
        }

        /// <summary>
        /// Clears everything without raising Changed. The base class disables the current contexts
        /// first.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _contextsToDelete.Clear();
            _contextsToAdd.Clear();
            _missingValues.Clear();
            _cache.Clear();
        }

        public void Set(IEnumerable<TValue> values)
        {
            // Null values mean an empty set: every context becomes a removal.
            if (values == null)
            {
                _contextsToDelete.AddRange(_contexts.Values);
                _contexts.Clear();
            }
            else
            {
                // Every current context starts as a removal candidate. A context is taken off this
                // list when its key shows up in the new values.
                _contextsToDelete.AddRange(_contexts.Values);

                foreach (var value in values)
                {
                    var key = _valAdapter(value);
                    IContext existing;

                    if (_contexts.TryGetValue(key, out existing))
                    {
                        _contextsToDelete.RemoveFast(existing);
                        var setter = (ISettableContext<TValue>) existing;

                        setter.Set(value);
                    }
                    else
                        _missingValues.Add(value);
                }

                // Removes from the map only the contexts whose keys are gone. They stay in
                // _contextsToDelete for reuse in the next loop.
                foreach (TContext cx in _contextsToDelete)
                {
                    _contexts.Remove(cx.Key);
                }

                foreach (var value in _missingValues)
                {
                    IContext mcx;
                    // A key can already be present here when the same new key occurs more than
                    // once in the input. The later value is then written into the same context, so
                    // the last one wins.
                    if (_contexts.TryGetValue(_valAdapter(value), out mcx))
                    {
                        ((ISettableContext<TValue>) mcx).Set(value);
                        continue;
                    }
                    // Re-keys an unclaimed context in place, so it is reported neither as removed
                    // nor as added.
                    if (_contextsToDelete.Count > 0)
                    {
                        var mIndex = _contextsToDelete.Count - 1;
                        mcx = _contextsToDelete[mIndex];
                        _contextsToDelete.RemoveAt(mIndex);
                    }
                    else
                    {
                        mcx = FetchContext();
                        _contextsToAdd.Add(mcx);
                    }
                    var setter = (ISettableContext<TValue>) mcx;
                    setter.Set(value);
                    _contexts[_valAdapter(value)] = mcx;
                }
            }

            _missingValues.Clear();

            // Nothing added or removed means no event, even when existing contexts were updated in
            // place.
            if (_contextsToAdd.Count == 0 && _contextsToDelete.Count == 0)
                return;
        

            foreach (var p in _contextsToAdd)
            {
                p.Enable();
            }

            // Added contexts are enabled before handlers run. Removed ones are still enabled while
            // handlers run and are disabled after.
            Raise(_contextsToAdd.Cast<TContext>(), _contextsToDelete.Cast<TContext>());

            foreach (var p in _contextsToDelete)
            {
                p.Disable();
            }

            // Removed contexts go into the pool, so a later Set can revive them.
            _cache.AddRange(_contextsToDelete);
            _contextsToAdd.Clear();
            _contextsToDelete.Clear();
        }

        /// <summary>
        /// Pops the most recently pooled context and re-enables it. It calls the factory only when
        /// the pool is empty.
        /// </summary>
        private TContext FetchContext()
        {
            if (_cache.Count == 0)
                return _fabric();
            var i = _cache.Count - 1;
            var cx = _cache[i];
            _cache.RemoveAt(i);
            cx.Enable();

            return (TContext) cx;
        }

        void IObservableSet.EnableChildren()
        {
            EnableChildren();
        }

        void IObservableSet.DisableChildren()
        {
            DisableChildren();
        }
    }
}
