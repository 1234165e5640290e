/*
 * Queues targets and later runs the activator on them in batches, newest first, removing each
 * target once it is activated. Duplicates are kept, and RemoveTarget drops only the first match.
 */
using System;
using System.Collections.Generic;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public class PostponedActivator <T>
    {
        private readonly Action<T> _activator;
        private readonly List<T> _postponedObjects = new List<T>();
        
        public PostponedActivator(Action<T> activator)
        {
            _activator = activator;
        }

        public bool Empty
        {
            get { return _postponedObjects.Count == 0; }
        }

        public void PostponeTargetActivation(T target)
        {
            _postponedObjects.Add(target);
        }

        public void RemoveTarget(T target)
        {
            _postponedObjects.Remove(target);
        }
        
        public void Clear()
        {
            _postponedObjects.Clear();
        }
        
        public bool TryActivateObjects(int count)
        {
            var lastIndex = _postponedObjects.Count - 1;
            // Walks down from the end at most count times. With 5 items and count 2, i takes 4
            // then 3 and stops at 2. A count of zero or less activates nothing.
            for (int i = lastIndex; lastIndex - count < i && i >= 0; --i)
            {
                _activator(_postponedObjects[i]);
                _postponedObjects.RemoveAt(i);
            }
            return _postponedObjects.Count == 0;
        }
    }
}
