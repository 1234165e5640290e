/*
 * Released objects are kept on a stack, so Get hands back the most recently released one first:
 * release A, then B, and the next two Gets return B, then A. Only when the stack is empty does Get
 * call create and then the create action. The get action runs on both paths. Release runs the
 * release action before storing, which is how ListPool clears its lists.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Dependencies.Utility
{
    /// <summary>
    /// Hands out released objects again before it creates new ones. Each action may be null.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly Stack<T> _free = new Stack<T>();
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnCreate;
        private readonly Func<T> _create;

        public ObjectPool(Action<T> actionOnGet, Action<T> actionOnRelease, Action<T> actionOnCreate, Func<T> create)
        {
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnCreate = actionOnCreate;
            _create = create;
        }

        public T Get()
        {
            T element;
            if (_free.Count > 0)
            {
                element = _free.Pop();
            }
            else
            {
                element = _create();
                if (_actionOnCreate != null)
                    _actionOnCreate(element);
            }

            if (_actionOnGet != null)
                _actionOnGet(element);
            return element;
        }

        public void Release(T element)
        {
            if (_actionOnRelease != null)
                _actionOnRelease(element);
            _free.Push(element);
        }
    }
}
