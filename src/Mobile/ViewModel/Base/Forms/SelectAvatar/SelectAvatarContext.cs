/*
 * Lets the user pick an avatar and apply it through the black-market item of type 901. Refresh
 * loads the item's price, name and stock, then builds one tile per avatar info. It parses the
 * user's avatar string into an index, using -1 when the string is missing or not numeric, and
 * selects that tile. Tile clicks call AvatarChanged, which records the choice. OnUseItem rejects
 * the current avatar; otherwise it uses an owned item, or first validates a purchase, before
 * sending SetAvatarCmd. SelectAvatarForHeroContext filters avatars by character, shows stock as a
 * raw number, confirms when the current avatar no longer exists, and closes its popup instead of
 * returning to the previous form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.SelectAvatar
{
	public class SelectAvatarContext : RefreshableContext
	{
		public readonly ContextList<SelectAvatarItemContext> Avatars = new ContextList<SelectAvatarItemContext>();
		public readonly BoolProperty IsBought = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty AmountInStock = new StringProperty();
		public readonly LongProperty Price = new LongProperty();

		protected int _selectedIndex = 0;
		protected int _userAvatarIndex = 0;
		/// <summary>
		/// Set in Initialize. True gives localized stock text; the hero variant sets it false to
		/// get the raw count.
		/// </summary>
		protected bool IsForm;

		protected override void Initialize(UserReadGuard user)
		{
			IsForm = true;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Sector.OnUserInfoChanged);
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			if (!AppModel.IsActive)
				throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");

			// Tiles are rebuilt before AvatarChanged runs, so the selection flags land on the new
			// items.
			SetChangeAvatarItemData(user);

			SetAvatars(user);

			int avatarIndex;
			string avatar = user.Sector.Avatar;
			if (avatar == null || !int.TryParse(avatar, out avatarIndex))
			{
				avatarIndex = -1;
			}

			_userAvatarIndex = avatarIndex;
			AvatarChanged(avatarIndex);
		}

		protected virtual void SetAvatars(UserReadGuard user)
		{
			Avatars.Set(GetAvatars());
		}

		protected IEnumerable<SelectAvatarItemContext.Params> GetAvatars()
		{
			return StaticData.Current.AvatarInfosData.Select((avatarInfo => new SelectAvatarItemContext.Params()
			{
				AvatarIndex = avatarInfo.Index,
				Callback = (AvatarChanged)
			}));
		}

		protected void AvatarChanged(int index)
		{
			foreach (var avatar in Avatars)
			{
				// Tiles match by sprite index, so an index of -1 selects none of them.
				avatar.ItemSelected.Set(index == avatar.SpriteIndex);
				_selectedIndex = index;
			}
		}

		private void SetChangeAvatarItemData(UserReadGuard user)
		{
			var avatarBlackMarketType = StaticData.Current.BlackMarketData.GetType(901);
			if (avatarBlackMarketType == null)
				return;

			// GoldMoney is cast to long to fit the LongProperty.
			Price.Set((long)avatarBlackMarketType.GetPrice(user).GoldMoney);
			Name.Set(avatarBlackMarketType.Name);
			var amount = user.BlackMarket.GetItemsCount(avatarBlackMarketType);
			if (IsForm)
			{
				AmountInStock.SetLocalizedValue("forms-blackMarket-items-inStock", amount);
			}
			else
			{
				AmountInStock.Set(amount);
			}

			IsBought.Set(amount > 0);
		}

		#region UI_Callbacks

		public virtual void OnUseItem()
		{
			if (!AppModel.IsActive)
				return;

			// Equal indices mean either nothing is selected and none is set (-1), or the current
			// avatar was picked again; each case gets its own message.
			if (_selectedIndex == _userAvatarIndex)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(_selectedIndex == -1 ? "popup-selectAvatar-avatarNotSelected" : "popup-selectAvatar-avatarIsAlreadyUsed"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
			}
			else
			{
				TryUseItem();
			}
		}

		protected virtual void TryUseItem()
		{
			CheckIfBoughtAndUseItem();
		}

		protected void CheckIfBoughtAndUseItem()
		{
			// An item already in stock is used at once. Otherwise MiniBankHelper validates the
			// price, and UseItem runs only from its OK callback.
			if (IsBought)
			{
				UseItem();
				return;
			}

			var blackMarketType = StaticData.Current.BlackMarketData.GetType(901);
			if (blackMarketType == null)
				return;

			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				Price = blackMarketType.GetPrice(),
				OnOkCallback = UseItem
			});
		}
		
		private void UseItem()
		{
			// The invariant culture keeps the index as plain digits, the form Refresh parses back.
			// The second argument is true when no item was in stock.
			var setAvatar = new SetAvatarCmd(_selectedIndex.ToString(CultureInfo.InvariantCulture), !IsBought);
			// Marking dirty when the command starts makes stock and selection refresh.
			setAvatar.IfStarting(cmd => MarkAsDirty())
					 .IfOk((cmd) => OnOkCallback())
					 .Execute();
		}

		protected virtual void OnOkCallback()
		{
			AppViewModel.Forms.OpenPrevious();
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeAvatar-ok"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
		}

		public void OnBuyButtonClick()
		{
			OnUseItem();
		}

		#endregion
	}

	public class SelectAvatarForHeroContext : SelectAvatarContext
	{
		protected override void Initialize(UserReadGuard user)
		{
			IsForm = false;
		}

		protected override void SetAvatars(UserReadGuard user)
		{
			Avatars.Set(GetAvatars(user));
		}

		protected IEnumerable<SelectAvatarItemContext.Params> GetAvatars(UserReadGuard user)
		{
			var characterId = user.Character.CharacterTypeId;
			return StaticData.Current.AvatarInfosData.Where(a => a.CharacterIds == null || a.CharacterIds.Contains(characterId)).Select(avatarInfo => new SelectAvatarItemContext.Params()
			{
				CharacterId = characterId,
				AvatarIndex = avatarInfo.Index,
				Callback = (AvatarChanged)
			});
		}

		#region UI_Callbacks

		private void CheckIfDeletedAndUseItem()
		{
			// All returns true when no avatar info carries the user's current index, including -1
			// when none is set. Only a Yes answer goes on to apply the new avatar.
			if (StaticData.Current.AvatarInfosData.All(avatar => avatar.Index != _userAvatarIndex))
			{
				AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState()
				{
					Buttons = DialogResult.Yes | DialogResult.No,
					IsCancellable = false,
					Message = Localizer.Instance.Localize("popup-deletedAvatar-changeHero"),
					OnDialogResult = (result) =>
					{
						if(result != DialogResult.Yes)
							return;
						CheckIfBoughtAndUseItem();
					}
				});
				return;
			}

			CheckIfBoughtAndUseItem();
		}

		protected override void TryUseItem()
		{
			CheckIfDeletedAndUseItem();
		}

		protected override void OnOkCallback()
		{
			AppViewModel.Popups.Close(PopupType.SelectAvatarPopup);
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeAvatar-ok"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
		}

		#endregion
	}

	public class SelectAvatarFormContext : FormContext
	{
		/// <summary>
		/// The embedded avatar context does the data work. This form's Refresh only checks that the
		/// model is active.
		/// </summary>
		public readonly SelectAvatarContext Context = new SelectAvatarContext();

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-selectAvatar-title");
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!AppModel.IsActive)
				throw new InvalidOperationException("Cannot init SelectAvatar without StaticData");
		}
	}
}
