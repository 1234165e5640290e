/*
 * Extends PlaySound so that pointer clicks from the required UUICustomEventTrigger reach the base
 * OnClick, but only while this component is enabled.
 */
using Assets.Core.Views.Base.Sound;
using Assets.Core.Views.UnityUI.Common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Sound
{
	[RequireComponent(typeof(UUICustomEventTrigger))]
	public class UUIPlaySound : PlaySound
	{
		protected override void OnAwake()
		{
			base.OnAwake();

			var trigger = GetComponent<UUICustomEventTrigger>();

			if (!trigger)
				return;

			trigger.RegisterEventCallback(EventTriggerType.PointerClick, PlayOnClick);
		}

		private void PlayOnClick()
		{
			if (!enabled)
				return;

			OnClick();
		}
	}
}
