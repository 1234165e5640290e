/*
 * Plays one randomly chosen SoundAsset when a configured pointer event or lifecycle step occurs.
 * Trigger and PlayOn hold ExecuteEvents and LifecycleSteps values as plain ints. Awake registers a
 * PointerClick callback on the required UUICustomEventTrigger. A click then runs PlayOnClick, then
 * OnClick, then OnEvent, which plays only if Trigger is Click. Awake, OnEnable and Start each play
 * when PlayOn names their step.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Core.Views.Base.Sound;
using Assets.Core.Views.UnityUI.Common;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Sound
{
	[RequireComponent(typeof(UUICustomEventTrigger))]
	public class UUIPlayRandomSound : MonoBehaviour
	{
		[EnumForInteger("ExecuteEvents")]
		public int Trigger;
		[EnumForInteger("LifecycleSteps")]
		public int PlayOn;
		[Range(0f, 1f)]
		public float volume = 1f;
		public List<SoundAsset> SoundAssets;
		public bool OverrideVolume;
		/// <summary>
		/// Holds the most recently played asset, so Stop can only stop that one.
		/// </summary>
		private SoundAsset _currentSound;

		[ContextMenu("Play")]
		public void Play()
		{
			if (SoundAssets == null || SoundAssets.Count == 0)
				return;

			// The int overload excludes its upper bound, so any index from 0 to Count - 1 can be
			// picked.
			var index = Random.Range(0, SoundAssets.Count);

			_currentSound = SoundAssets[index];
			// Without OverrideVolume the configured volume is ignored and the sound plays at 1.
			_currentSound.PlayOneShot(OverrideVolume ? volume : 1f);
		}

		[ContextMenu("Stop")]
		public void Stop()
		{
			if (_currentSound == null)
				return;

			_currentSound.Stop();
		}

		private void PlayOnClick()
		{
			// Clicks are ignored while the component is disabled, although the callback stays
			// registered.
			if (!enabled)
				return;

			OnClick();
		}

		#region Event Functions

		protected void OnPress(bool isPressed)
		{
			OnEvent(isPressed ? (int)ExecuteEvents.Press : (int)ExecuteEvents.Release);
		}

		protected void OnClick()
		{
			OnEvent((int)ExecuteEvents.Click);
		}

		protected void OnEvent(int eventIndex)
		{
			if (Trigger == eventIndex)
				Play();
		}

		#endregion

		protected void Awake()
		{
			var awakeIndex = (int) LifecycleSteps.Awake;
			if (PlayOn == (int)LifecycleSteps.Awake)
			{
				Play();
			}
			else
			{
				OnLifecycleStep(awakeIndex);
			}

			var trigger = GetComponent<UUICustomEventTrigger>();

			if (!trigger)
				return;

			trigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, PlayOnClick);
		}

		protected void Start()
		{
			var startIndex = (int) LifecycleSteps.BeforeFirstFrame;
			if (PlayOn == (int) LifecycleSteps.BeforeFirstFrame)
				Play();
			else
				OnLifecycleStep(startIndex);
		}

		protected void OnEnable()
		{
			var enableIndex = (int) LifecycleSteps.Enabled;
			if (PlayOn == (int) LifecycleSteps.Enabled)
				Play();
			else
				OnLifecycleStep(enableIndex);
		}

		protected void OnLifecycleStep(int stepIndex)
		{
			if (stepIndex == PlayOn)
				Play();
		}
	}
}
