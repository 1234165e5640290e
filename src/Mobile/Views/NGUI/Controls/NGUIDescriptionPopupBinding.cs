/*
 * Opens and closes the NGUI versions of several description and reward popups for one widget. Each
 * open override fills a popup-specific specification from the shared Widget, the inherited
 * PopupLifeTime and, for most popups, a camera offset. It then passes the specification to that
 * popup type's static Open or TryOpen. Each close override calls the static Close of the matching
 * popup type. The camera offset comes from the nearest CameraScrollController above this object.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.Views.Base.Bindings;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.NGUI.Extensions.Popups;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class NGUIDescriptionPopupBinding : BaseDescriptionPopupBinding
	{
		public UIWidget Widget;
		private CameraScrollController _scrollController;

		private CameraScrollController ScrollController
		{
			// Found with GetComponentInParent and then cached; as long as none is found, every
			// access searches again.
			get { return _scrollController ?? (_scrollController = GetComponentInParent<CameraScrollController>()); }
		}

		protected override void OpenDescriptionPopup()
		{
			var specification = new NGUIItemDescriptionPopup.NGUIItemSpecification
			{
				Align = Aligne,
				CameraOffset = GetCameraOffset(),
				LifeTime = PopupLifeTime,
				TargetWidget = Widget,
				Text = Description
			};
			
			ItemDescriptionPopup<NGUIItemDescriptionPopup.NGUIItemSpecification>.Open(specification);
		}

		protected override void CloseDescriptionPopup()
		{
			ItemDescriptionPopup<NGUIItemDescriptionPopup.NGUIItemSpecification>.Close();
		}

		protected override void OpenChestRewardPopup(int index)
		{
			// Offset is the widget's local x truncated to an int, e.g. 45.9 gives 45.
			var specification = new ChestRewardPopupNGUI.NGUIItemSpecification
			{
				LifeTime = PopupLifeTime,
				Widget = Widget,
				CameraOffset = GetCameraOffset(),
				Offset = (int) Widget.transform.localPosition.x,
				ChestIndex = index
			};

			ChestRewardPopup<ChestRewardPopupNGUI.NGUIItemSpecification>.TryOpen(specification);
		}

		protected override void CloseChestRewardPopup()
		{
			ChestRewardPopup<ChestRewardPopupNGUI.NGUIItemSpecification>.Close();
		}

		protected override void OpenBluelightChestRewardPopup(int index)
		{
			// The item id adds the chest index to 12000, so index 3 gives 12003; this popup gets
			// no camera offset.
			var specification = new BluelightChestRewardPopupNGUI.NGUIItemSpecification
			{
				LifeTime = PopupLifeTime,
				Widget = Widget,
				BlackMarketItemId = 12000 + index
			};

			BluelightChestRewardPopup<BluelightChestRewardPopupNGUI.NGUIItemSpecification>.TryOpen(specification);
		}

		protected override void CloseBluelightChestRewardPopup()
		{
			BluelightChestRewardPopup<BluelightChestRewardPopupNGUI.NGUIItemSpecification>.Close();
		}

        /// <summary>
        /// Built like the chest reward popup, except that it carries the quest state instead of a
        /// chest index.
        /// </summary>
        protected override void OpenGiftRewardToolTipPopup(UserRef<QuestState> state)
        {
            var specification = new GiftRewardToolTipPopupNGUI.NGUIItemSpecification
            {
                LifeTime = PopupLifeTime,
                Widget = Widget,
                CameraOffset = GetCameraOffset(),
                Offset = (int)Widget.transform.localPosition.x,
                State = state
            };

            GiftRewardToolTipPopup<GiftRewardToolTipPopupNGUI.NGUIItemSpecification>.TryOpen(specification);
        }

        protected override void CloseGiftRewardToolTipPopup()
        {
            GiftRewardToolTipPopup<GiftRewardToolTipPopupNGUI.NGUIItemSpecification>.Close();
        }

		/// <summary>
		/// Flag counts per category go to the popup unchanged; Offset is computed the same way as
		/// for the chest popup.
		/// </summary>
		protected override void OpenFlagsDescription(Dictionary<int, int> flagsByCategory)
		{
			var specification = new NGUIFlagItemsPopup.NGUIFlagItemsSpecification
			{
				CameraOffset = GetCameraOffset(),
				FlagsByCategory = flagsByCategory,
				LifeTime = PopupLifeTime,
				Offset = (int) Widget.transform.localPosition.x,
				Widget = Widget
			};

			FlagItemsPopup<NGUIFlagItemsPopup.NGUIFlagItemsSpecification>.TryOpen(specification);	
		}

		protected override void CloseFlagsDescription()
		{
			FlagItemsPopup<NGUIFlagItemsPopup.NGUIFlagItemsSpecification>.Close();
		}

		protected override void ConfigureOpenedFeatures()
		{
			
		}

		/// <summary>
		/// Returns the world-space offset from the scroll camera to the centre of the scroll crop
		/// area, with z dropped.
		/// </summary>
		private Vector2 GetCameraOffset()
		{
			// Any missing piece, or an inaccessible resizer, gives zero, so the popups open with
			// no camera offset.
			if (!ScrollController || !ScrollController.Camera || !ScrollController.WidgetResizer ||
			    ScrollController.WidgetResizer.IsInaccessible)
			{
				return Vector2.zero;
			}

			// If the crop area is a UIWidget, its world centre is used; otherwise its transform
			// position is used.
			var anchor = ScrollController.WidgetResizer.CropRect as UIWidget;
			Vector3 position = anchor != null
				? anchor.worldCenter
				: ScrollController.WidgetResizer.CropRect.transform.position;

			return position - ScrollController.Camera.transform.position;
		}
	}
}
