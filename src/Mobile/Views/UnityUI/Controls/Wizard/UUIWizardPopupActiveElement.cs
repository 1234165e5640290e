/*
 * Wizard popup element that, unless DenyClick is set, routes pointer clicks from ClickTarget's
 * trigger, or its own, to OnClick. When its step runs, it can instantiate PointerTemplate once
 * under Target, show one arrow child and stretch the pointer over Target. The pointer is destroyed
 * at once on a wrong step, or along with this component.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard
{
	public class UUIWizardPopupActiveElement : WizardPopupActiveElement
	{
		public GameObject ClickTarget;
		public bool LoadPointer;
		public bool ResetScale;
		public GameObject PointerTemplate;
		
		[EnumForInteger("WizardArrowTypes")]
		public int Arrow;
		
		private GameObject _instance;
		
		protected void Awake()
		{
			if (!DenyClick)
			{
				RegisterClickHandler();
			}
		}

		protected void OnDestroy()
		{
			if (_instance != null)
			{
				Destroy(_instance);
			}
		}

		protected override void HandleWrongStep()
		{
			if (_instance != null)
			{
				DestroyImmediate(_instance);
			}
		}

		protected override void RunImplementation(System.Action callback)
		{
			base.RunImplementation(callback);
			
			// _instance doubles as a guard, so a running step never creates a second pointer while
			// one exists.
			if (!LoadPointer || PointerTemplate == null || _instance != null)
			{
				return;
			}

			_instance = Instantiate(PointerTemplate);
			if (_instance == null)
			{
				return;
			}

			Transform transform = _instance.transform;
			// Child 0 is left as in the template; with Arrow 2 and four children, child 2 is shown
			// and children 1 and 3 are hidden. Arrow 0 or an out-of-range value keeps every child
			// as instantiated.
			if (Arrow > 0 && Arrow < transform.childCount)
			{
				for (int i = 1; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.SetActive(i == Arrow);
				}
			}
			_instance.layer = gameObject.layer;
			// Parenting with worldPositionStays false, then zeroing position and rotation, centres
			// the pointer on Target.
			_instance.transform.SetParent(Target.transform, false);
			_instance.transform.localPosition = Vector3.zero;
			_instance.transform.localRotation = Quaternion.identity;

			var rect = Target.GetComponent<RectTransform>();
			if (rect == null)
			{
				return;
			}

			var instanceRect = _instance.GetComponent<RectTransform>();
			// Anchors spanning zero to one with zero offsets make the pointer fill Target's
			// rectangle; a Target without a RectTransform skips this.
			instanceRect.anchorMax = Vector2.one;
			instanceRect.anchorMin = Vector2.zero;
			instanceRect.offsetMax = Vector2.zero;
			instanceRect.offsetMin = Vector2.zero;
		}

		private void RegisterClickHandler()
		{
			var trigger = GetEventTrigger();
			if (trigger)
			{
				trigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, OnClick);
			}
			else
			{
				Debug.LogWarning(string.Format("{0}. UUIWizardPopupActiveElement. UUICustomEventTrigger required.", name));
			}
		}

		private UUICustomEventTrigger GetEventTrigger()
		{
			return ClickTarget != null ? ClickTarget.GetComponent<UUICustomEventTrigger>() : GetComponent<UUICustomEventTrigger>();
		}
	}
}
