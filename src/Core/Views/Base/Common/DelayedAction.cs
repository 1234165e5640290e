/*
 * Runs Action at one chosen moment: on Awake, on Start, on each enable, on each FixedUpdate, or
 * after the end of a frame, a set number of frames or a set number of seconds. The timed moments
 * run inside the Do coroutine. Do is started once from Start, or on every enable when
 * ResetOnEnable is set. Subclasses supply Action to switch objects, a behaviour or a renderer on
 * or off.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
	public abstract class DelayedAction : MonoBehaviour
	{
		public Moment DoOn;

		public float Seconds = 1;
		public int Frames = 1;

		public bool ResetOnEnable;

		public enum Moment
		{
			Awake,
			Start,
			Enable,
			WaitForEndOfFrame,
			FixedUpdate,
			WaitForFrames,
			WaitForSeconds
		}

		protected virtual void Awake()
		{
			if (DoOn == Moment.Awake)
			{
				Action();
			}
		}

		/// <summary>
		/// With ResetOnEnable set, Start skips the coroutine because OnEnable, which runs before
		/// Start, has already started it.
		/// </summary>
		protected void Start()
		{
			if (!ResetOnEnable)
			{
				StartCoroutine(Do());
			}
		}

		/// <summary>
		/// The Awake, Enable and FixedUpdate moments have no case here, so for them the coroutine
		/// ends without acting.
		/// </summary>
		protected virtual IEnumerator Do()
		{
			switch (DoOn)
			{
				case Moment.Start:
					Action();
					break;
				case Moment.WaitForEndOfFrame:
					yield return new WaitForEndOfFrame();
					Action();
					break;
				case Moment.WaitForFrames:
					// A Frames value of 0 or less runs Action in the same frame.
					for (int i = 0; i < Frames; i++)
					{
						yield return null;
					}
					Action();
					break;
				case Moment.WaitForSeconds:
					yield return new WaitForSeconds(Seconds);
					Action();
					break;
			}
		} 

		protected virtual void OnEnable()
		{
			// The Enable moment fires on every enable and ignores ResetOnEnable; otherwise each
			// enable starts a new Do without stopping the earlier ones.
			if (DoOn == Moment.Enable)
			{
				Action();
			}
			else if (ResetOnEnable)
			{
				StartCoroutine(Do());
			}
		}

		protected virtual void FixedUpdate()
		{
			if (DoOn == Moment.FixedUpdate)
			{
				Action();
			}
		}

		public abstract void Action();
	}

	public class DelayedActivator : DelayedAction
	{
		public System.Collections.Generic.List<GameObject> Targets;

		public bool Disable;

		public override void Action()
		{
			if (Targets == null)
			{
				return;
			}

			// Unity's bool conversion skips entries that are null or destroyed.
			foreach (var go in Targets.Where(o => o))
			{
				go.SetActive(!Disable);
			}
		}
	}

	public class DelayedComponentActivator : DelayedAction
	{
		public MonoBehaviour Component;

		public bool Disable;

		public override void Action()
		{
			// Component must be assigned before the action fires.
			Component.enabled = !Disable;
		}
	}

	public class DelayedRendererActivator : DelayedAction
	{
		public Renderer Renderer;

		public bool Disable;

		public override void Action()
		{
			Renderer.enabled = !Disable;
		}
	}
}
