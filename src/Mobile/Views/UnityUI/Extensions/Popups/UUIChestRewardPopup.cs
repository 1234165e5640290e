/*
 * Tooltip popup for a chest reward, placed beside the Target carried in its specification. Start
 * lets a pointer click on EventTrigger close the popup. Preparation starts the
 * UUITooltipExtensions.SetPositions coroutine, which reads the container, tooltip, target and
 * arrow rectangles exposed through the ITooltip properties below.
 */
using Assets.Mobile.Views.Base.Popups;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
	public class UUIChestRewardPopup : ChestRewardPopup<UUIChestRewardPopup.UUIItemSpecification>, ITooltip, UUITooltipExtensions.IUUITooltip
	{
		#region Class_UUIItemSpecification

		/// <summary>
		/// Built by the caller with the anchor Target, LifeTime and the ChestIndex to show.
		/// </summary>
		public new class UUIItemSpecification : ChestRewardPopup<UUIItemSpecification>.IChestSpecification, IItemSpecification
		{
			public RectTransform Target;

			public float LifeTime { get; set; }

			public int ChestIndex { get; set; }
		}
		
		#endregion Class_UUIItemSpecification

		public RectTransform MainContainer;
		public RectTransform Tooltip;
		public RectTransform Arrow;
		public UUICustomEventTrigger EventTrigger;

		protected override void Start()
		{
			base.Start();
			// Without EventTrigger the error is logged, and the popup cannot be closed by a click.
			if(EventTrigger == null)
			{
				Debug.LogError("EventTrigger is not setted", gameObject);
				return;
			}
			EventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, Close);
		}

		public override bool IsAvailable
		{
			// True only with a specification and when UUITooltipExtensions.IsAvailableFields
			// accepts the assigned fields.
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
		/// Null while no specification is set.
		/// </summary>
		public RectTransform TargetTransform { get { return Specification != null ? Specification.Target : null; } }

		public RectTransform ArrowTransform { get { return Arrow; } }

		/// <summary>
		/// Intentionally empty hook of the tooltip interface for this popup.
		/// </summary>
		public void PreSetPositions()
		{
		}

		#endregion
	}
}
