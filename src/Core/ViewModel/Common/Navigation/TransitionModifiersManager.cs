/*
 * Lets registered transitions wrap an action: the first modifier enumerated receives the callback,
 * every other modifier runs with null, and with no modifiers the callback runs at once.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using System.Collections.Generic;

    public class TransitionModifiersManager
    {
        private readonly HashSet<ITransition> _transitionModifiers = new HashSet<ITransition>();

        public void AddTransitionModifier(ITransition modifier)
        {
            _transitionModifiers.Add(modifier);
        }

        public void RemoveTransitionModifier(ITransition modifier)
        {
            _transitionModifiers.Remove(modifier);
        }

        public void RunWithTransitionModifiers(Action callback)
        {
            // Despite its name, first turns true after the first modifier, so only that modifier
            // gets the callback; it also records that at least one modifier ran.
            bool first = false;
            foreach (ITransition modifier in _transitionModifiers)
            {
                modifier.RunTransition(first ? null : callback);
                first = true;
            }

            if (!first)
            {
                callback();
            }
        }
    }
}
