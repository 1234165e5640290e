/*
 * Start hooks a click on EventTrigger to Close; IsAvailable requires a specification, a Label and
 * the fields UUITooltipExtensions checks; Preparation fills the text and starts SetPositions,
 * which reads the container, tooltip, target and arrow through the ITooltip properties.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
	/// <summary>
	/// Item description tooltip pointing at Specification.Target; shows the specification's text in
	/// Label and is laid out by UUITooltipExtensions.
	/// </summary>
	public class UUIItemDescriptionPopup : ItemDescriptionPopup<UUIItemDescriptionPopup.UUIItemSpecification>, ITooltip, UUITooltipExtensions.IUUITooltip
	{
		/// <summary>
		/// Carries the RectTransform the tooltip points at and the text; LifeTime is only stored
		/// here.
		/// </summary>
		public class UUIItemSpecification : ItemDescriptionPopup<UUIItemDescriptionPopup.UUIItemSpecification>.IDescriptionSpecification
		{
			public RectTransform Target;

			public float LifeTime { get; set; }

			public string Text { get; set; }
		}

		public RectTransform MainContainer;
		public RectTransform Tooltip;
		public RectTransform Arrow;
		public Text Label;
		public UUICustomEventTrigger EventTrigger;

		/// <summary>
		/// A tap on EventTrigger closes the popup.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			// base.Start has already run; without EventTrigger the popup just cannot be closed by
			// a click.
			if (EventTrigger == null)
			{
				Debug.LogError("EventTrigger is not setted", gameObject);
				return;
			}
			EventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, Close);
		}

		public override bool IsAvailable
		{
			get { return Specification != null && Label != null && UUITooltipExtensions.IsAvailableFields(this); }
		}

		protected override void Preparation()
		{
			// Assumes IsAvailable held, as Specification and Label are read without checks.
			Label.text = Specification.Text;
			// Positions are set by a coroutine, so they may not be final when Preparation returns.
			StartCoroutine(UUITooltipExtensions.SetPositions(this));
		}

		#region Implementation of ITooltip

		public RectTransform MainContainerTransform { get { return MainContainer; } }

		public RectTransform TooltipTransform { get { return Tooltip; } }

		/// <summary>
		/// Null when there is no specification.
		/// </summary>
		public RectTransform TargetTransform { get { return Specification != null ? Specification.Target : null; } }

		public RectTransform ArrowTransform { get { return Arrow; } }

		public void PreSetPositions()
		{
		}

		#endregion
	}
}
