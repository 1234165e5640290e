using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems
{
	/// <summary>
	/// Shop row for an inventory key. Keys are only bought here; an inventory chest of the same
	/// factory, rarity and tier spends them when it is opened.
	/// </summary>
	public class BlackMarketInventoryKeyContext : BlackMarketItemBaseContext
	{
		public readonly IntProperty KeyRace = new IntProperty();
		public readonly IntProperty KeyRarity = new IntProperty();
		public readonly StringProperty Info = new StringProperty();

		protected override void Refresh(UserReadGuard user)
		{
			var key = BaseItem.InventoryKeyData;
			var technology = (TechnologyTypeId)key.RequiredTechnology;
			Name.Set(BaseItem.Name);
			Info.Set(BlackMarketItemHelper.GetInventoryItemText(technology));
			KeyRace.Set(BlackMarketItemHelper.GetInventoryItemTypeId(technology, false));
			KeyRarity.Set((int)key.Rareness);
			SetAmount(Count);
			StorageUseButtonVisibility.Set(false);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}
	}
}
