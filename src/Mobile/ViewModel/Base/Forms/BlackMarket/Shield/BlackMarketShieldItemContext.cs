/*
 * Fills a shield row with an icon and a description chosen from the item id, and gates its use
 * through ShieldHelper. Plain buying does not check that gate. Buy-and-use and use both check it
 * first and do nothing when it fails.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Shield
{
	/// <summary>
	/// Shop row for a sector shield (full or scouting protection). A shield is used only when
	/// ShieldHelper allows it for this player.
	/// </summary>
	public class BlackMarketShieldItemContext : BlackMarketItemBaseContext
	{
		public readonly IntProperty IconIndex = new IntProperty();
		public readonly StringProperty Description = new StringProperty();

		protected override void Refresh(UserReadGuard user)
		{
			var id = (BlackMarketItemId)BaseItem.Id;
			Name.Set(BaseItem.Name);
			IconIndex.Set(ShieldHelper.GetIconBgIndex(id));
			// The description has two forms, picked by whether the item's effect is full user
			// protection.
			Description.Set(ShieldHelper.GetShieldItemDescriptionText(ShieldHelper.GetEffectType(id) == EffectTypeId.UserFullProtection));
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}

		protected override void BuyAndUseItem()
		{
			if (!CanUse())
			{
				return;
			}
			// The check comes before the confirmation popup, so a shield that can't be used is not
			// bought this way either.
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, true).IfStarting(MarkAsDirty).Execute());
		}

		protected override void UseItem()
		{
			if (!CanUse())
			{
				return;
			}
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}

		/// <summary>
		/// Opens its own read guard on the user, since the button handlers get none, and disposes
		/// it before returning.
		/// </summary>
		private bool CanUse()
		{
			using (var user = AppModel.ReadUser())
			{
				return ShieldHelper.CanUseShield(user, (BlackMarketItemId)BaseItem.Id);
			}
		}
	}
}
