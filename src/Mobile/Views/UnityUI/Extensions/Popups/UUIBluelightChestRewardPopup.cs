/*
 * Tooltip popup for the item named by BlackMarketItemId, placed beside the Target carried in its
 * specification. Start makes a pointer click on EventTrigger close the popup. Preparation starts
 * the UUITooltipExtensions.SetPositions coroutine, which works with the container, tooltip, target
 * and arrow rectangles exposed through the ITooltip properties below.
 */
using Assets.Mobile.Views.Base.Popups;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
	public class UUIBluelightChestRewardPopup : BluelightChestRewardPopup<UUIBluelightChestRewardPopup.UUIItemSpecification>, ITooltip, UUITooltipExtensions.IUUITooltip
	{
		#region Class_UUIItemSpecification

		/// <summary>
		/// Filled by the caller with the anchor Target, LifeTime and BlackMarketItemId.
		/// </summary>
		public new class UUIItemSpecification : BluelightChestRewardPopup<UUIItemSpecification>.IBluelightSpecification, IItemSpecification
		{
			public RectTransform Target;

			public float LifeTime { get; set; }

			public int BlackMarketItemId { get; set; }
		}
		
		#endregion Class_UUIItemSpecification

		public RectTransform MainContainer;
		public RectTransform Tooltip;
		public RectTransform Arrow;
		public UUICustomEventTrigger EventTrigger;

		protected override void Start()
		{
			base.Start();
			if (EventTrigger == null)
			{
				// With no EventTrigger, the error is logged and no click closes the popup.
				Debug.LogError("EventTrigger is not setted", gameObject);
				return;
			}
			EventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, Close);
		}

		public override bool IsAvailable
		{
			// Requires a specification and that UUITooltipExtensions.IsAvailableFields accepts
			// this popup's fields.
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
		/// Null until a specification is set.
		/// </summary>
		public RectTransform TargetTransform { get { return Specification != null ? Specification.Target : null; } }

		public RectTransform ArrowTransform { get { return Arrow; } }

		/// <summary>
		/// Left empty, so this popup adds no step of its own to positioning.
		/// </summary>
		public void PreSetPositions()
		{
		}

		#endregion
	}
}
