/*
 * Activates the Targets after a delay each time this component is enabled, with the delay counted
 * in frames or in seconds. If AutoDisable is set, it deactivates them again when the component is
 * disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Mobile.Views.NGUI.Controls
{
	public class PostponedEnablerControl : MonoBehaviour
	{
		public List<GameObject> Targets;
		public PostponeType Type;
		public int Amount;
		public bool AutoDisable;

		protected void OnEnable()
		{
			if (Targets == null || Targets.Count == 0)
			{
				return;
			}

			StartCoroutine(DelayedEnabler());
		}

		private IEnumerator DelayedEnabler()
		{
			if (Type == PostponeType.Frames)
			{
				// Amount 3 waits three frames; zero or a negative value activates the targets at
				// once.
				var amount = Amount;
				while (amount > 0)
				{
					amount--;
					yield return null;
				}
			}
			else
			{
				// Waits whole seconds, since Amount is an int, measured in Unity's scaled time.
				yield return new WaitForSeconds(Amount);
			}

			foreach (var target in Targets)
			{
				if (target != null)
					target.SetActive(true);
			}
		}

		protected void OnDisable()
		{
			if (!AutoDisable || Targets == null || Targets.Count == 0)
			{
				return;
			}

			foreach (var target in Targets)
			{
				if (target != null)
					target.SetActive(false);
			}
		}

		public enum PostponeType
		{
			Frames,
			Seconds
		}
	}
}
