/*
 * Builds view-model contexts for a user's inventory screen: the per-group attack and defense
 * bonuses from equipped items, and a grid of four chests, each listing the key items that belong
 * to it. InventoryItemsBonusesContext is filled once through Set from a user's game data and, for
 * the current user only, refills itself from live data when the inventory changes.
 * InventoryKeysContext creates one InventoryChestItemContext per chest index, and each chest fills
 * its own InventoryKeyItemContext list from black market static data and the user's item counts.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Core.Model.Gameplay.Inventory;
	using Assets.Core.Model.Gameplay.Inventory.Data;
	using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Users.Data;
	using Assets.Core.Model.Gameplay;
	
	/// <summary>
	/// Shows the character type and eight bonus strings, one attack and one defense value for each
	/// of four troop groups, for either the current user or another user.
	/// </summary>
	public class InventoryItemsBonusesContext : RefreshableContext
	{
		public readonly IntProperty CharacterType = new IntProperty();

		public readonly StringProperty NordsAttack = new StringProperty();

		public readonly StringProperty OrcsAttack = new StringProperty();

		public readonly StringProperty ElvesAttack = new StringProperty();

		public readonly StringProperty DragonsAttack = new StringProperty();

		public readonly StringProperty NordsDefense = new StringProperty();

		public readonly StringProperty OrcsDefense = new StringProperty();

		public readonly StringProperty ElvesDefense = new StringProperty();

		public readonly StringProperty DragonsDefense = new StringProperty();

		/// <summary>
		/// False until Set runs, so Subscribe and Refresh do nothing before then; it also decides
		/// whether the bonus lookup treats the data as the current user's.
		/// </summary>
		private bool _isCurrentUser;

		/// <summary>
		/// Fills the properties once from the given data. Only when userId is the logged-in user do
		/// later inventory changes refresh them; for anyone else the values stay a snapshot. A null
		/// gameData leaves everything untouched, including the current-user flag.
		/// </summary>
		public void Set(UserGameData gameData, long userId)
		{
			if (gameData == null)
			{
				return;
			}
			
			_isCurrentUser = userId == AppModel.UserId;
			SetInfo(gameData);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			if (!_isCurrentUser)
			{
				return;
			}
			
			Subscriber.Enable(user.Inventory.OnInventoryChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (!_isCurrentUser)
			{
				return;
			}
			
			// Reads the live data rather than the snapshot passed to Set, so the shown bonuses
			// follow the current inventory.
			SetInfo(user.RawGameData);
		}

		private void SetInfo(UserGameData gameData)
		{
			if (gameData == null)
			{
				return;
			}
			
			if (gameData.CharacterData != null)
			{
				// TypeId is shifted to a zero-based value, for example type 1 becomes 0; -1 marks
				// a user with no character data.
				CharacterType.Set(gameData.CharacterData.TypeId - 1);
			}
			else
			{
				CharacterType.Set(-1);
			}
			
			UserInventoryData userInventoryData = gameData.InventoryData;
			
			// Each display name maps to one troop group: Nords to Infantry, Orcs to Armoured,
			// Elves to Artillery, Dragons to Aerospace. The same mapping is used again for the
			// defense values below.
			NordsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, userInventoryData, _isCurrentUser).AttackBonus);
			OrcsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, userInventoryData, _isCurrentUser).AttackBonus);
			ElvesAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, userInventoryData, _isCurrentUser).AttackBonus);
			DragonsAttack.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, userInventoryData, _isCurrentUser).AttackBonus);
			NordsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Infantry, userInventoryData, _isCurrentUser).DefenseBonus);
			OrcsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Armoured, userInventoryData, _isCurrentUser).DefenseBonus);
			ElvesDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Artillery, userInventoryData, _isCurrentUser).DefenseBonus);
			DragonsDefense.Set(InventoryWrapperReadOnly.GetPowerBonusByGroup(TroopsGroupId.Aerospace, userInventoryData, _isCurrentUser).DefenseBonus);
		}
	}
	
	/// <summary>
	/// Lists four chests, one per index from 0 to 3, each rebuilt from the user's data on refresh.
	/// </summary>
	public class InventoryKeysContext : RefreshableContext
	{
		public readonly ContextList<InventoryChestItemContext> Chests = new ContextList<InventoryChestItemContext>();
		
		protected override void Refresh(UserReadGuard user)
		{
			Chests.Set(user, GetItems());
		}
		
		/// <summary>
		/// Marks the context dirty so the chest list is rebuilt on the next refresh, picking up
		/// changed key counts.
		/// </summary>
		public void RefreshContext()
		{
			MarkAsDirty();
		}
		
		private static IEnumerable<int> GetItems()
		{
			for (int index = 0; index < 4; index++)
			{
				yield return index;
			}
		}
	}
	
	public class InventoryChestItemContext : SimpleContext, ISettableContext2<int>
	{
		public readonly ContextList<InventoryKeyItemContext> Keys = new ContextList<InventoryKeyItemContext>();

		public readonly IntProperty ChestType = new IntProperty();
		
		/// <summary>
		/// type is the zero-based chest index; ChestType shows it one-based, so index 0 is shown as
		/// 1. Each index from 0 to 3 selects the technology its keys must require; any other index
		/// keeps -1.
		/// </summary>
		public void Set(UserReadGuard user, int type)
		{
			ChestType.Set(type + 1);
			
			long techId = -1;
			
			switch (type)
			{
				case 0:
					techId = 1058;
					break;
				case 1:
					techId = 1062;
					break;
				case 2:
					techId = 1065;
					break;
				case 3:
					techId = 1070;
					break;
			}

			Keys.Set(SetKeys(user, techId, type));
		}

		/// <summary>
		/// Lazily yields one entry per matching key; Type carries the one-based chest index, the
		/// same value as ChestType.
		/// </summary>
		private IEnumerable<InventoryKeyItemContext.Params> SetKeys(UserReadGuard user, long techId, int type)
		{
			// Skips chest items and keys with rareness 0. Each remaining market key for this
			// technology gives one entry with the user's count of it.
			IEnumerable<BlackMarketItem> universalInventoryKeys = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.InventoryKeyItems].Where(i => !i.IsInventoryChestItem && i.InventoryKeyData.Rareness != 0 && i.InventoryKeyData.RequiredTechnology == techId);
			
			foreach (BlackMarketItem key in universalInventoryKeys)
			{
				yield return new InventoryKeyItemContext.Params
				{
					Rarity = (int)key.InventoryKeyData.Rareness,
					Quantity = user.BlackMarket.GetItemsCount(key),
					Type = type + 1
				};
			}
		}
	}
	
	public class InventoryKeyItemContext : SimpleContext, ISettableContext<InventoryKeyItemContext.Params>
	{
		public readonly IntProperty KeyRace = new IntProperty();
		
		public readonly IntProperty KeyRarity = new IntProperty();
		
		public readonly StringProperty Quantity = new StringProperty();
		
		/// <summary>
		/// Copies the prepared values into the bound properties; KeyRace receives the one-based
		/// chest index.
		/// </summary>
		public void Set(Params data)
		{
			KeyRarity.Set(data.Rarity);
			KeyRace.Set(data.Type);
			Quantity.Set(data.Quantity);
		}

		public class Params
		{
			public int Rarity;
			
			public int Quantity;
			
			public int Type;
		}
	}
}
