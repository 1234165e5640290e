/*
 * Tooltip popup for a gift reward tied to a quest state, placed beside the Target in its
 * specification. Start registers a pointer click on EventTrigger that closes it. Preparation
 * starts the UUITooltipExtensions.SetPositions coroutine, which uses the container, tooltip,
 * target and arrow rectangles exposed through the ITooltip members below.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Extensions;
using Assets.Mobile.Views.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Extensions.Popups
{
	public class UUIGiftRewardToolTipPopup : GiftRewardToolTipPopup<UUIGiftRewardToolTipPopup.UUIItemSpecification>, ITooltip, UUITooltipExtensions.IUUITooltip
	{
		#region Class_UUIItemSpecification

		/// <summary>
		/// Holds the anchor Target, LifeTime and the UserRef to the QuestState whose reward is
		/// shown.
		/// </summary>
		public new class UUIItemSpecification : GiftRewardToolTipPopup<UUIGiftRewardToolTipPopup.UUIItemSpecification>.IGiftRewardSpecification, IItemSpecification
		{
			public RectTransform Target;

			public float LifeTime { get; set; }

			public UserRef<QuestState> State { get; set; }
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
				// Logged as an error; the popup then stays without click-to-close.
				Debug.LogError("EventTrigger is not setted", gameObject);
				return;
			}
			EventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, Close);
		}

		public override bool IsAvailable
		{
			// Available only when a specification exists and
			// UUITooltipExtensions.IsAvailableFields accepts the fields.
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
		/// Null when the popup has no specification yet.
		/// </summary>
		public RectTransform TargetTransform { get { return Specification != null ? Specification.Target : null; } }

		public RectTransform ArrowTransform { get { return Arrow; } }

		/// <summary>
		/// No work is needed here for this popup, so the hook stays empty.
		/// </summary>
		public void PreSetPositions()
		{
		}

		#endregion
	}
}
