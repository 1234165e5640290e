/*
 * Drives every animator in the inherited Animators collection by state name or by bool parameter,
 * and maps enum values to those names. In the generic subclass, SetState(T) plays the Name of the
 * first StateKey whose State matches. SetStateDeferred writes the bool of every parameter key,
 * true only where the key matches. IStateSetter callers pass a plain int, which is converted to T
 * only if the enum defines it.
 */
using System;
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;
using Object = System.Object;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class AnimationStateSetter : AnimationPause
    {
        protected virtual void SetState(string stateName)
        {
            if (String.IsNullOrEmpty(stateName)) return;

            // Null or destroyed animators fail Unity's bool check and are skipped.
            foreach (var animator in Animators)
                if (animator)
                    animator.Play(stateName);
        }

        protected virtual void SetStateParameter(string parameterName, bool paramValue)
        {
            if (string.IsNullOrEmpty(parameterName)) return;

            foreach (var animator in Animators)
                if (animator)
                    animator.SetBool(parameterName, paramValue);
        }
    }

    [Serializable]
    public class StateKey<T>
    {
        public T State;
        public String Name;
    }

    public class AnimationStateSetter<T, TStateKey> : AnimationStateSetter, IStateSetter where TStateKey : StateKey<T>
    {
		public TStateKey[] AvailableStates;
		public TStateKey[] AvailableStateParams;

        void IStateSetter.SetState(int state)
        {
            if (Enum.IsDefined(typeof(T), state))
            {
                var toggleState = (T)Enum.ToObject(typeof(T), state);
                SetState(toggleState);
            }
            else
                Debug.LogError("Enum not defined!");
        }
        
        public virtual void SetState(T state)
        {
			foreach(var stateKey in AvailableStates)
			{
				if (stateKey.State.Equals(state))
				{
					SetState(stateKey.Name);
					return;
				}
			}
        }

		public virtual void SetStateDeferred(T state)
		{
			foreach(var stateKey in AvailableStateParams)
			{
				// Every listed parameter is written, so with keys A and B and state B, A becomes
				// false and B becomes true.
				SetStateParameter(stateKey.Name, stateKey.State.Equals(state));
			}
		}
    }
}
