/*
 * Fills an upgrade pack row from the pack data's type and wires its buttons. Buying passes through
 * the confirmation popup, and an owned pack is activated by ItemId, with the row marked dirty once
 * the command succeeds.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems
{
	/// <summary>
	/// Shop row for an upgrade pack (buildings or technologies); using it adds the pack's upgrade
	/// items.
	/// </summary>
	public class BlackMarketUpgradeItemContext : BlackMarketItemBaseContext
	{
		public readonly IntProperty UpgradePackTypeId = new IntProperty();
		public readonly StringProperty Description = new StringProperty();

		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			// The helper maps the pack type to an icon kind, and its int value is stored for the
			// view.
			UpgradePackTypeId.Set((int)BlackMarketItemHelper.GetBlackMarketPackIconType(BaseItem.PackData.Type));
			Description.Set(TrophyHelper.GetUpgradePackDescription(BaseItem.PackData.Type));
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}

		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
