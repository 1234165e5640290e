/*
 * Shows one VIP or utility item in the black market and handles buying and using it. The item's
 * kind comes from whichever data block it carries: any of five blocks marks it as miscellaneous,
 * otherwise it is a VIP activator or points item. Refresh syncs the owned count and rebuilds the
 * display. Buying asks for confirmation, except an activator bought while VIP is already active,
 * which shows a message instead. Using an item either discards skills or activates the quantity
 * picked on the slider.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Skills.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems
{
	public class BlackMarketVipItemContext : BlackMarketItemBaseContext
	{
		public readonly BoolProperty IsActivator = new BoolProperty();
		public readonly BoolProperty IsVipPoint = new BoolProperty();
		public readonly BoolProperty IsMiscItem = new BoolProperty();

		public readonly IntProperty IconIndex = new IntProperty();
		public readonly IntProperty ItemTypeId = new IntProperty();

		public readonly StringProperty BuyButtonText = new StringProperty();
		public readonly StringProperty ActivationTime = new StringProperty();
		public readonly StringProperty PointsQuantity = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowDescription = new BoolProperty();

		/// <summary>
		/// The quantity to activate; the slider keeps it at 1 or more, and it goes back to 1 after
		/// each activation.
		/// </summary>
		protected int SelectedAmount = 1;
		
		public readonly BlackMarketSliderContext Slider = new BlackMarketSliderContext();

		public BlackMarketVipItemContext() {}

		public override void Set(Parameters value)
		{
			base.Set(value);
			Slider.Set(Amount.Value);
		}

		protected virtual void SetParameters(UserReadGuard user)
		{
			// The item is misc when any of these five data blocks is present, and SetMiscItemsInfo
			// then picks the first match in its own order.
			var isMisc = BaseItem.UpdateSectorData != null ||
			             BaseItem.ConstructionWorkersData != null ||
			             BaseItem.ResearcherData != null ||
			             BaseItem.InventoryItemDestroyerData != null || BaseItem.DiscardSkillsData != null;
			IsMiscItem.Set(isMisc);
			
			Name.Set(BaseItem.Name);
			IsActivator.Set(BaseItem.VipActivatorData != null);
			IsVipPoint.Set(BaseItem.VipPointsData != null);
			ItemTypeId.Set((int)BaseItem.ItemTypeId);
			Slider.Set(Amount.Value);

			// Activators are used as soon as they are bought, so their button uses the buy-and-use
			// label.
			BuyButtonText.SetLocalizedValue(BaseItem.VipActivatorData != null ? "forms-blackMarket-items-buttonBuyAndUse" : "forms-blackMarket-items-buttonBuy");
			
			if (isMisc)
				SetMiscItemsInfo(user);
			else
				SetVipItemsInfo();
		}

		protected override void Refresh(UserReadGuard user)
		{
			SetAmount(Count);
			SetParameters(user);

			// Worker items show the use button only when at least one is owned and fewer workers
			// are free than the maximum. This is the same test SetMiscItemsInfo applies.
			if (BaseItem.ConstructionWorkersData != null)
			{
				StorageUseButtonVisibility.Set(Count > 0 && user.Workers.MaxCount > user.Workers.AvailableWorkersCount);
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Slider.OnSelectedValueChanged += OnSelectionChanged;
		}

		private void OnSkillsDiscardFinished()
		{
			using (var user = AppModel.EditUserOrUseCurrent())
			{
				user.Skills.SkillsToDiscard.Clear();
			}
			
			MarkAsDirty();
		}

		protected override void BuyItem()
		{
			bool vipExist;
			// The read guard is released before any popup opens, so only the flag outlives it.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				vipExist = user.Vip.ActiveState != null;
			}
			// Every non-activator, and an activator bought with no active VIP, goes through the
			// confirmation popup.
			if (!IsActivator || !vipExist)
			{
				OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-blackMarket-buyVipActivator-message-activationInProgress"), DialogResult.Ok);
			}
		}

		private void ExcecuteBuyCommand()
		{
			// Always buys a quantity of one; the second argument tells the command whether the
			// item is an activator.
			var cmd = new BuyBlackMarketItemCmd(BaseItem.Id, IsActivator, 1);
			
			cmd.IfStarting(delegate(IGameCmd command)
				{
					IsActivationInProgress.Set(true);
					// An activator takes effect on purchase, so the view is marked dirty when the
					// command starts.
					if (IsActivator)
						MarkAsDirty();
				})
				.IfFinished(delegate(IGameCmd command)
				{
					IsActivationInProgress.Set(false);
				}).Execute();
		}

		protected override void UseItem()
		{
			if (BaseItem.DiscardSkillsData != null)
			{
				using (var user = AppModel.EditUserOrUseCurrent())
				{
					// The command takes the current set of skills picked for discard, and that set
					// is cleared only when the command succeeds.
					var cmd = new DiscardPointsByItemCmd(user.Skills.SkillsToDiscard);
					cmd.BlockUi().IfOk(OnSkillsDiscardFinished).Execute();
				}
			}
			else
			{
				// The command captures SelectedAmount when it is built, so resetting it on the
				// next line does not change this activation.
				var cmd = new ActivateBlackMarketItemCmd(ItemId, SelectedAmount);
			
				cmd.IfOk(delegate(IGameCmd _){ MarkAsDirty(); }).Execute();
				SelectedAmount = 1;
			}
		}
		
		private void OnSelectionChanged(int itemsAmount)
		{
			// Values of 1 or less become 1, e.g. 0 or -3 both select one item.
			SelectedAmount = itemsAmount <= 1 ? 1 : itemsAmount;
		}

		/// <summary>
		/// Activators get their icon from their duration and show that duration. Points items show
		/// the point count and get an icon index from their id. Any VIP item can be used from
		/// storage.
		/// </summary>
		private void SetVipItemsInfo()
		{
			var iconInd = 0;
			if (BaseItem.VipActivatorData != null)
			{
				iconInd = GetActivatorIconIndex();
				ActivationTime.Set(
					BlackMarketItemHelper.GetUsualPeriodString(TimeSpan.FromSeconds(BaseItem.VipActivatorData.DurationSeconds)));
			}
			else if (BaseItem.VipPointsData != null)
			{
				PointsQuantity.Set(BaseItem.VipPointsData.Points);
				iconInd = BaseItem.Id - 600;
			}

			IconIndex.Set(iconInd);

			StorageUseButtonVisibility.Set(true);
		}

		/// <summary>
		/// Checks the item's data blocks in a fixed order, and the first match sets the description
		/// key, the use-button test and the duration. A sector-update item only gets an icon index,
		/// so it shows no description and a zero duration.
		/// </summary>
		private void SetMiscItemsInfo(UserReadGuard user)
		{
			var visibilityvalue = false;
			var description = string.Empty;
			TimeSpan time = new TimeSpan();
			if (BaseItem.UpdateSectorData != null)
			{
				IconIndex.Set(BaseItem.Id - 900);
			}
			else if (BaseItem.DiscardSkillsData != null)
			{
				description = "forms-blackMarketItem-discardSkill-description";
			}
			else if (BaseItem.ConstructionWorkersData != null)
			{
				description = "items-constructionWorker-description";
				// The item can be used only when one is owned and there is room for another
				// worker.
				visibilityvalue = Count > 0 && user.Workers.MaxCount > user.Workers.AvailableWorkersCount;
				time = BaseItem.ConstructionWorkersData.Duration;
			}
			else if (BaseItem.ResearcherData != null)
			{
				description = "items-tempResearcher-description";
				visibilityvalue = Count > 0 && user.Researchers.MaxCount > user.Researchers.AvailableWorkersCount;
				time = BaseItem.ResearcherData.Duration;
			}
			else if (BaseItem.InventoryItemDestroyerData != null)
			{
				description = "items-tempDestroyer-description";
				visibilityvalue = Count > 0 && user.InventoryDestroyers.MaxCount > user.InventoryDestroyers.AvailableWorkersCount;
				time = BaseItem.InventoryItemDestroyerData.Duration;
			}

			// The description is shown only for items the user does not already own.
			ShowDescription.Set(!IsOwnItem);

			StorageUseButtonVisibility.Set(visibilityvalue);
			Description.Set(!string.IsNullOrEmpty(description) ? Localizer.Instance.Localize(description) : string.Empty);
			ActivationTime.Set(BlackMarketItemHelper.GetUsualPeriodString(time));
		}

		/// <summary>
		/// Maps known activator durations in seconds to icon slots: 1800 gives 0, 3600 gives 1,
		/// 86400 gives 2, 172800 gives 3, 604800 gives 4 and 2592000 gives 5. Any other duration
		/// also falls back to 0.
		/// </summary>
		private int GetActivatorIconIndex()
		{
			switch (Convert.ToInt32(BaseItem.VipActivatorData.DurationSeconds))
			{
				case 30 * 60:
					return 0;
				case 60 * 60:
					return 1;
				case 60 * 60 * 24:
					return 2;
				case 60 * 60 * 24 * 2:
					return 3;
				case 60 * 60 * 24 * 7:
					return 4;
				case 60 * 60 * 24 * 30:
					return 5;
				default:
					return 0;
			}
		}

		public void OpenBank()
		{
			AppViewModel.Forms.Open(FormType.BankForm);
		}
	}
}
