/*
 * Tooltip popup listing flag items from a category-to-count style dictionary of ints, placed
 * beside the Target in its specification. Start makes a pointer click on EventTrigger close it.
 * Preparation runs the UUITooltipExtensions.SetPositions coroutine over the container, tooltip,
 * target and arrow rectangles exposed below.
 */
using System.Collections.Generic;
using Assets.Mobile.Views.Base.Popups;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
	public class UUIFlagItemsPopup : FlagItemsPopup<UUIFlagItemsPopup.UUIFlagsSpecification>, ITooltip, UUITooltipExtensions.IUUITooltip
	{
		#region Class_UUIFlagsSpecification

		/// <summary>
		/// Carries the anchor Target, LifeTime and the FlagsByCategory dictionary passed in by the
		/// opener.
		/// </summary>
		public new class UUIFlagsSpecification : FlagItemsPopup<UUIFlagItemsPopup.UUIFlagsSpecification>.IFlagsSpecification, IItemSpecification
		{
			public RectTransform Target;

			public float LifeTime { get; set; }

			public Dictionary<int, int> FlagsByCategory { get; set; }
		}
		
		#endregion Class_UUIFlagsSpecification

		public RectTransform MainContainer;
		public RectTransform Tooltip;
		public RectTransform Arrow;
		public UUICustomEventTrigger EventTrigger;

		protected override void Start()
		{
			base.Start();
			if (EventTrigger == null)
			{
				// A missing EventTrigger is reported and skipped, so no click-to-close is
				// registered.
				Debug.LogError("EventTrigger is not setted", gameObject);
				return;
			}
			EventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, Close);
		}

		public override bool IsAvailable
		{
			// Both a specification and fields accepted by UUITooltipExtensions.IsAvailableFields
			// are needed.
			get { return Specification != null && UUITooltipExtensions.IsAvailableFields(this); }
		}

		protected override void Preparation()
		{
			StartCoroutine(UUITooltipExtensions.SetPositions(this));
		}

		#region Implementation of ITooltip

		public RectTransform MainContainerTransform { get { return MainContainer; } }

		public RectTransform TooltipTransform { get { return Tooltip; } }
	    
		/// <summary>
		/// Returns null when no specification has been set.
		/// </summary>
		public RectTransform TargetTransform { get { return Specification != null ? Specification.Target : null; } }

		public RectTransform ArrowTransform { get { return Arrow; } }

		/// <summary>
		/// Empty: this popup needs no adjustment of its own here.
		/// </summary>
		public void PreSetPositions()
		{
		}

		#endregion
	}
}
