/*
 * Renames the player's sector by spending a black-market item. Refresh reads the item's price,
 * name and stock count. OnUseItem checks the new name locally, confirms a purchase when none is in
 * stock, then sends TrySetSectorNameCmd. The server result sets IsAlreadyUsed, AlertText and
 * AvailableVariants. _isForm, set through Set, chooses between message boxes plus closing the
 * form, and inline AlertText plus closing ChangeNamePopup. OnBuyButtonClick buys one item and
 * marks the context dirty, so stock and IsBought update.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
	public class ChangeNameContext : RefreshableContext {
		public readonly BoolProperty IsAlreadyUsed = new BoolProperty();
		public readonly BoolProperty ChangingInProgress = new BoolProperty();
		public readonly StringProperty NewName = new StringProperty();
		public readonly StringProperty AvailableVariants = new StringProperty();
		public readonly StringProperty AlertText = new StringProperty();
		public readonly BoolProperty IsBought = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly LongProperty Price = new LongProperty();

		public Action OnActionFinished;

		private BlackMarketItem _item;
		/// <summary>
		/// True in form mode, which ChangeNameFormContext selects. False routes messages into
		/// AlertText and closes the popup on success.
		/// </summary>
		private bool _isForm;

		public void Set(bool isForm) {
			_isForm = isForm;
		}

		/// <summary>
		/// Each enable clears the previous attempt's input and taken flag.
		/// </summary>
		protected override void OnEnabled() {
			IsAlreadyUsed.Set(false);
			NewName.Set(string.Empty);
		}

		protected override void Refresh(Core.Model.Gameplay.UserReadGuard user) {
			// Cleared on every refresh, so a message from an earlier attempt disappears when data
			// updates.
			AlertText.Set(string.Empty);
			SetRenameItemData(user);
		}

		private void SetRenameItemData(Core.Model.Gameplay.UserReadGuard user) {
			// If the static data has no such item, _item is null. OnUseItem and OnBuyButtonClick
			// then do nothing, and the other properties keep their old values.
			_item = StaticData.Current.BlackMarketData.GetType(900);
			if (_item == null) {
				return;
			}
			Price.Set((long)_item.GetPrice(user).GoldMoney);
			Name.Set(_item.Name);
			int itemsCount = user.BlackMarket.GetItemsCount(_item);
			// Form mode shows localized in-stock text. Otherwise the bare count is shown, e.g. 3
			// becomes "3".
			string amount = _isForm
				? Localizer.Instance.Localize("forms-blackMarket-items-inStock", new object[] {
					itemsCount
				})
				: itemsCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
			AmountInStock.Set(amount);
			// IsBought decides in OnUseItem whether a purchase confirmation comes before the
			// rename.
			IsBought.Set(itemsCount > 0);
		}

		/// <summary>
		/// Returns false, after showing a message, when the new name equals the current sector name
		/// or fails the profanity check. Returns true otherwise.
		/// </summary>
		private bool ItemUsageValidation() {
			IsAlreadyUsed.Set(false);
			using (Core.Model.Gameplay.UserReadGuard user = AppModel.ReadUserOrUseCurrent()) {
				if (user.Sector.Name == NewName) {
					if (_isForm) {
						AppViewModel.Dialogs
							.OpenMessageBox(Localizer.Instance.Localize("popup-changeName-sameName"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
					}
					else {
						AlertText.Set(Localizer.Instance.Localize("popup-changeName-sameName"));
					}
					return false;
				}
			}
			// Runs after the read guard is disposed, so the user is not held during the check.
			if (ProfanityManager.CheckUserName(NewName)) {
				return true;
			}
			ShowWrongNamePopup();
			return false;
		}

		private void UseItem() {
			// The second argument is true when no item is in stock. The purchase was already
			// confirmed in OnUseItem.
			new TrySetSectorNameCmd(NewName, !IsBought)
				.IfStarting(cmd => {
					ChangingInProgress.Set(true);
					// User edits stay blocked from start until IfFinished unblocks them, whatever
					// the outcome.
					AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
				})
				.IfOk((cmd) => {
					TrySetSectorNameCmd tCmd = (TrySetSectorNameCmd)cmd;
					ChangingInProgress.Set(false);
					// An invalid name only shows the wrong-words message. A taken name shows the
					// alert and alternatives. Either way the popup or form stays open.
					if (tCmd.ResultDto.InvalidName) {
						ShowWrongNamePopup();
						return;
					}
					else if (tCmd.ResultDto.Taken) {
						IsAlreadyUsed.Set(true);

						AlertText.Set(Localizer.Instance.Localize("forms-changeName-alreadyUsed"));

						HandleAvailableNames(tCmd);
						return;
					}
					else {
						IsAlreadyUsed.Set(false);
						AlertText.Set(string.Empty);
					}
					if (!_isForm) {
						AppViewModel.Popups.Close(PopupType.ChangeNamePopup);
					}
					else {
						AppViewModel.Alerts
							.OpenSync(PopupType.AlertPopup, new AlertPopupContextState {
								Buttons = DialogResult.Ok,
								Message = Localizer.Instance.Localize("popup-changeName-ok")
							});
						AppViewModel.Forms.CloseSync();
					}
				})
				.IfError(cmd => {
					// Any command error sets the already-used flag, not a separate error state.
					IsAlreadyUsed.Set(true);
					ChangingInProgress.Set(false);
				})
				.IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
				.Execute();
		}

		private void ShowWrongNamePopup() {
			if (_isForm) {
				AppViewModel.Dialogs
					.OpenMessageBox(Localizer.Instance.Localize("popups-changeName-wrongWords"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
			else {
				AlertText.Set(Localizer.Instance.Localize("popups-changeName-wrongWords"));
			}
		}

		protected virtual void HandleAvailableNames(TrySetSectorNameCmd rCmd) {
			AvailableVariants.Set(ComposeAvailableNames(rCmd.ResultDto.AlternativeNames));
		}

		private static string ComposeAvailableNames(string[] names) {
			// A null or empty array gives an empty string. ["a","b"] gives "a" and "b" on separate
			// lines.
			if (names == null || names.Length == 0) {
				return string.Empty;
			}
			return string.Join(Environment.NewLine, names);
		}

		public void OnUseItem() {
			if (_item == null || !ItemUsageValidation()) {
				return;
			}
			// With nothing in stock, UseItem runs only from the purchase dialog's OK callback.
			if (!IsBought) {
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
					Price = _item.GetPrice(),
					OnOkCallback = UseItem
				});
				return;
			}
			UseItem();
		}

		public void OnBuyButtonClick() {
			if (_item == null) {
				return;
			}
			// MarkAsDirty runs as the success callback, so the next refresh shows the new stock
			// count and IsBought.
			BuyItem(_item.GetPrice(), _item.Id, MarkAsDirty);
		}

		/// <summary>
		/// After the purchase is confirmed, one item is bought and onBought runs on success.
		/// </summary>
		private static void BuyItem(Core.Model.Gameplay.Common.Resources price, int itemId, Action onBought) {
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
				Price = price,
				OnOkCallback = () => new Core.Model.Gameplay.Shop.BlackMarket.Commands.BuyBlackMarketItemCmd(itemId).IfOk(() => onBought()).Execute()
			});
		}
	}
}
