/*
 * Generic one-instance MonoBehaviour base that exposes the first awakened instance as Instance.
 * Later duplicates destroy their own GameObject and skip every hook. Subclasses override
 * OnAwaking, OnStarting, OnUpdating and OnDestroying instead of the Unity messages.
 */
using System;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class SingletonBehavior<TBehaviour> : MonoBehaviour
		where TBehaviour : MonoBehaviour
	{
		public static TBehaviour Instance { get; private set; }

		protected bool SelfDestroying { get; private set; }

		protected virtual void OnAwaking()
		{
		}

		protected virtual void OnStarting()
		{
		}

		protected virtual void OnUpdating()
		{
		}

		protected virtual void OnDestroying()
		{
		}

		protected virtual bool DestroyOnLoad
		{
			get { return false; }
		}

		protected void Awake()
		{
			if (SingletonBehavior<TBehaviour>.Instance)
			{
				SelfDestroying = true;
				// Destroying the whole GameObject also removes any other components on it.
				// SelfDestroying then silences Start, Update and OnDestroy for this duplicate.
				Destroy(gameObject);
			}
			else
			{
				if (!DestroyOnLoad)
				{
					// By default the singleton persists across scene loads; overriding
					// DestroyOnLoad to true keeps it in its scene.
					DontDestroyOnLoad(gameObject);
				}
				Instance = this as TBehaviour;
				// The cast yields null when TBehaviour is not this object's type, for example a
				// class deriving from SingletonBehavior<OtherType>.
				if (Instance == null)
					throw new InvalidOperationException("SingletonBehavior: Wrong template argument: " + typeof(TBehaviour));
				OnAwaking();
			}
		}

		protected void Start()
		{
			if (!SelfDestroying)
			{
				OnStarting();
			}
		}

		protected void Update()
		{
			if (!SelfDestroying)
			{
				OnUpdating();
			}
		}

		protected void OnDestroy()
		{
			// A duplicate never clears Instance, so destroying it leaves the original registered.
			if (SelfDestroying)
				return;
			OnDestroying();
			Instance = null;
		}
	}
}
