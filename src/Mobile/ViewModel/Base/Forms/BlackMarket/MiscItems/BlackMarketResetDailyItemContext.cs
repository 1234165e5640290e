/*
 * Shows a daily quest reset row and maps its buttons to shop commands: buying goes through the
 * confirmation popup, buy-and-use sends the same command with true, and using an owned reset
 * activates it by ItemId.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems
{
	/// <summary>
	/// Shop row for a daily quest reset; using it draws new daily quests of its kind.
	/// </summary>
	public class BlackMarketResetDailyItemContext : BlackMarketItemBaseContext
	{
		protected override void Refresh(UserReadGuard user)
		{
			SetParameters(user);
		}

		/// <summary>
		/// Virtual so a derived row can fill more fields; the use button shows only while at least
		/// one is owned.
		/// </summary>
		protected virtual void SetParameters(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}

		protected override void BuyAndUseItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, true).IfStarting(MarkAsDirty).Execute());
		}

		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
