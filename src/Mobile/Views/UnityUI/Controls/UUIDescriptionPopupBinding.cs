/*
 * Binds description-style popups to clicks on the required UUICustomEventTrigger, whose pointer
 * clicks go to the base OnClick. Each Open override fills a UnityUI specification with
 * PopupLifeTime, Target and its own payload, then hands it to the static opener of the matching
 * popup type. Each Close override calls that type's static Close. ConfigureOpenedFeatures builds
 * Description from the row context and only then enables clicking.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.Views.Base.Bindings;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.UnityUI.Extensions.Popups;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Core.Views.UnityUI.Common;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls
{
	[RequireComponent(typeof (UUICustomEventTrigger))]
	public class UUIDescriptionPopupBinding : BaseDescriptionPopupBinding
	{
		/// <summary>
		/// Anchor rectangle put into every specification; each popup returns it as its
		/// TargetTransform for positioning.
		/// </summary>
		public RectTransform Target;

		protected override void OnAwake()
		{
			var eventTrigger = GetComponent<UUICustomEventTrigger>();
			eventTrigger.RegisterEventCallback(UnityEngine.EventSystems.EventTriggerType.PointerClick, OnClick);
		}

		protected override void OpenDescriptionPopup()
		{
			var specification = new UUIItemDescriptionPopup.UUIItemSpecification();
			specification.LifeTime = PopupLifeTime;
			specification.Text = Description;
			specification.Target = Target;
			// The description popup is opened with Open, while the other popups below go through
			// TryOpen.
			ItemDescriptionPopup<UUIItemDescriptionPopup.UUIItemSpecification>.Open(specification);
		}

		protected override void CloseDescriptionPopup()
		{
			ItemDescriptionPopup<UUIItemDescriptionPopup.UUIItemSpecification>.Close();
		}

		protected override void OpenChestRewardPopup(int index)
		{
			var specification = new UUIChestRewardPopup.UUIItemSpecification();
			specification.LifeTime = PopupLifeTime;
			specification.ChestIndex = index;
			specification.Target = Target;
			ChestRewardPopup<UUIChestRewardPopup.UUIItemSpecification>.TryOpen(specification);
		}

		protected override void CloseChestRewardPopup()
		{
			ChestRewardPopup<UUIChestRewardPopup.UUIItemSpecification>.Close();
		}

		protected override void OpenBluelightChestRewardPopup(int index)
		{
			var specification = new UUIBluelightChestRewardPopup.UUIItemSpecification();
			specification.LifeTime = PopupLifeTime;
			// The index argument is stored as BlackMarketItemId, not as a chest index.
			specification.BlackMarketItemId = index;
			specification.Target = Target;
			BluelightChestRewardPopup<UUIBluelightChestRewardPopup.UUIItemSpecification>.TryOpen(specification);
		}

		protected override void CloseBluelightChestRewardPopup()
		{
			BluelightChestRewardPopup<UUIBluelightChestRewardPopup.UUIItemSpecification>.Close();
		}

		protected override void OpenGiftRewardToolTipPopup(Core.Model.Gameplay.UserRef<QuestState> state)
		{
			var specification = new UUIGiftRewardToolTipPopup.UUIItemSpecification();
			specification.LifeTime = PopupLifeTime;
			specification.State = state;
			specification.Target = Target;
			GiftRewardToolTipPopup<UUIGiftRewardToolTipPopup.UUIItemSpecification>.TryOpen(specification);
		}

		protected override void CloseGiftRewardToolTipPopup()
		{
			GiftRewardToolTipPopup<UUIGiftRewardToolTipPopup.UUIItemSpecification>.Close();
		}

		protected override void OpenFlagsDescription(Dictionary<int, int> flagsByCategory)
		{
			var specification = new UUIFlagItemsPopup.UUIFlagsSpecification();
			specification.LifeTime = PopupLifeTime;
			specification.FlagsByCategory = flagsByCategory;
			specification.Target = Target;
			FlagItemsPopup<UUIFlagItemsPopup.UUIFlagsSpecification>.TryOpen(specification);
		}

		protected override void CloseFlagsDescription()
		{
			FlagItemsPopup<UUIFlagItemsPopup.UUIFlagsSpecification>.Close();
		}

		protected override void ConfigureOpenedFeatures()
		{
			// Context must be a PlayerLevelInfoDetailsItemContext; any other context, or none,
			// throws below and leaves _canClick unchanged.
			var context = Context as ViewModel.Base.Forms.PlayerLevelsInfoForm.PlayerLevelInfoDetailsItemContext;
			if (context == null)
			{
				throw new Exception("Cant find PlayerLevelInfoDetailsItemContext");
			}

			// The localized LocalizeKey text is the format: {0} takes the name and {1} the
			// description, so "{0} - {1}" with Gold and Buys items gives "Gold - Buys items".
			Description = string.Format(Localizer.Instance.Localize(LocalizeKey), context.Name.Value, context.Description.Value);

			// Clicking is allowed only once a description text has been built.
			_canClick = true;
		}
	}
}
