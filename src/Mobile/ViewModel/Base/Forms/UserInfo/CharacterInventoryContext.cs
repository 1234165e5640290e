/*
 * Builds the inventory tab of a user-info screen for one user, showing their character, equipped
 * slots, item bonuses and alliance emblem, and, for the signed-in user only, the main and
 * temporary stores, dust, keys and breaker status. Set picks the user and forces a resubscribe and
 * refresh. The signed-in user's data is read from the live user model and kept current through
 * subscriptions, while another user's data is fetched once with GetUserGameDataCmd. Clicks on any
 * slot go through ProcessItemSelection, which keeps one selection across stores and equipped slots
 * and opens the matching item or chest info panel. OnSort and BreakerClick send commands and then
 * mark the context dirty or open other forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	public class CharacterInventoryContext : ConstantTabContext<UserInfoBaseContext.Tab>
	{
		/// <summary>
		/// Used when the game data carries no CharacterData, so the character view still gets a
		/// valid type id.
		/// </summary>
		private const int DefaultCharacterTypeId = 1;

		/// <summary>
		/// Tab pages in the order Bonuses, MainStore, TemporaryStore, matching the indices of the
		/// private Tab enum.
		/// </summary>
		public readonly TabsContext Tabs;

		public readonly ContextList<InventorySlotItem> LeftSlots = new ContextList<InventorySlotItem>();

		public readonly ContextList<InventorySlotItem> RightSlots = new ContextList<InventorySlotItem>();

		public readonly InventoryItemsBonusesContext InventoryBonuses = new InventoryItemsBonusesContext();

		public readonly MainStoreContext MainStore = new MainStoreContext();

		public readonly TemporaryStoreContext TemporaryStore = new TemporaryStoreContext();

		public readonly InventoryKeysContext KeysContext = new InventoryKeysContext();

		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		public readonly CharacterContext Character = new CharacterContext();

		public readonly InventoryItemInfoContext ItemInfoContext;

		public readonly InventoryChestInfoContext ChestInfoContext = new InventoryChestInfoContext();



		/// <summary>
		/// Null until Set is called; Refresh fetches nothing for another user while it is empty.
		/// </summary>
		private long? _userId;

		/// <summary>
		/// Chooses both the data source in Refresh and whether Subscribe enables any events.
		/// </summary>
		private bool _isCurrentUser;

		public readonly BoolProperty ShowKeys = new BoolProperty();

		public readonly BoolProperty ShowItemInfo = new BoolProperty();

		public readonly BoolProperty ShowChestInfo = new BoolProperty();

		public readonly BoolProperty HasEnoughItems = new BoolProperty();

		public readonly BoolProperty HasItemsToUse = new BoolProperty();

		public readonly BoolProperty HasItemsToPowder = new BoolProperty();

		public readonly BoolProperty CanBuyArtefacts = new BoolProperty();

		public readonly BoolProperty IsLoading = new BoolProperty();

		public readonly BoolProperty HasAnAlliance = new BoolProperty();

		public readonly IntProperty CharacterId = new IntProperty();

		public readonly IntProperty TemporaryItemQuantity = new IntProperty();

		public readonly IntProperty StoreItemQuantity = new IntProperty();

		public readonly IntProperty CharacterOwnerId = new IntProperty();

		public readonly StringProperty Level = new StringProperty();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty DustQuantity = new StringProperty();

		public readonly StringProperty KeysQuantity = new StringProperty();

		public readonly StringProperty BreakerInfo = new StringProperty();



		public CharacterInventoryContext() : this(new InventoryItemInfoContext())
		{
		}

		/// <summary>
		/// A flavour passes its own item info context.
		/// </summary>
		protected CharacterInventoryContext(InventoryItemInfoContext itemInfoContext)
		{
			ItemInfoContext = itemInfoContext;
			// Page order must stay in step with the Tab enum, because Set writes Tabs.Index from
			// that enum.
			Tabs = new TabsContext(new IContext[]
			{
				InventoryBonuses,
				MainStore,
				TemporaryStore
			});
			// Switching pages clears every selection and hides the info panels, because
			// OnCloseInfoView calls ProcessItemSelection(null).
			Tabs.OnTabIndexChange += OnCloseInfoView;
		}



		protected override void OnEnabled()
		{
			base.OnEnabled();
			// Comparison requests are handled only while the tab is enabled; OnDisabled removes
			// the same handler, so the two overrides must stay paired.
			ItemInfoContext.OnComparisonInitiated += SelectItemForComparison;
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();
			ItemInfoContext.OnComparisonInitiated -= SelectItemForComparison;
		}



		public void Set(long userId)
		{
			_userId = userId;
			_isCurrentUser = _userId.Value == AppModel.UserId;
			// 0 marks the signed-in user and 1 any other user.
			CharacterOwnerId.Set(_isCurrentUser ? 0 : 1);
			// The signed-in user opens on MainStore (1), others on Bonuses (0), since the stores
			// are only filled for the signed-in user in SetCurrentUserInfo.
			var indexTab = (Tab)(_isCurrentUser ? 1 : 0);
			Tabs.Index = (int)indexTab;
			// The user is known only now: what the first refresh subscribed and showed was for none.
			MarkAsDirtyAndResubscribe();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Another user's data is a one-off fetch, so no model events are enabled for it.
			if (!_isCurrentUser)
			{
				return;
			}
			Subscriber.Enable(user.Inventory.OnInventoryChanged);
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
			Subscriber.Enable(user.Character.OnCharacterChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// SetCurrentUserInfo must run before SetGeneralInfo, because SetPropertiesForWizard
			// reads MainStore.Slots, which MainStore.Set fills.
			if (_isCurrentUser)
			{
				SetCurrentUserInfo(user);
				SetGeneralInfo(user, user.RawGameData, AppModel.UserId);
				RefreshBreaker(user);
				return;
			}
			// IsLoading stays true from start to finish of the command, so a refresh during a
			// fetch does not start a second one.
			if (IsLoading || !_userId.HasValue)
			{
				return;
			}
			var cmd = new GetUserGameDataCmd(_userId.Value);
			cmd.IfStarting(cmdArg => IsLoading.Set(true))
				.IfFinished(cmdArg => IsLoading.Set(false))
			   .IfOk(cmdArg =>
			   {
					var response = ((GetUserGameDataCmd)cmdArg).Response;
					var gameData = response.Dto.GameData;
					// The fetched game data describes the viewed user, while the guard supplies
					// the signed-in user for checks such as artefacts and for filling the slot
					// lists.
					using (var readGuard = AppModel.ReadUserOrUseCurrent())
					{
						var currentUser = readGuard;
						SetGeneralInfo(currentUser, gameData, _userId.Value);
					}
				}).Execute();
		}

		private void SetGeneralInfo(UserReadGuard user, UserGameData gameData, long userId)
		{
			Level.Set(gameData.Account.Level);
			Name.Set(gameData.Sector.Name);
			CanBuyArtefacts.Set(_isCurrentUser && BlackMarketItemHelper.HaveArtefacts(user));
			var characterTypeId = gameData.CharacterData == null ? DefaultCharacterTypeId : gameData.CharacterData.TypeId;
			CharacterId.Set(characterTypeId);
			Character.Set(characterTypeId, false);
			InventoryBonuses.Set(gameData, userId);
			LeftSlots.Set(user, SetSlots(true, gameData));
			RightSlots.Set(user, SetSlots(false, gameData));
			SetPropertiesForWizard(user);

			var characterUserNote = AppModel.UserNotes[userId];
			var hasAlliane = characterUserNote != null && characterUserNote.AllianceId != null;
			// Cleared first so a previously shown user's alliance does not remain; it becomes true
			// only when both the user note and its alliance note exist.
			HasAnAlliance.Set(false);
			if (!hasAlliane)
			{
				return;
			}
			var allianceNote = AppModel.AllianceNotes[characterUserNote.AllianceId.Value];
			var allianceExists = !(allianceNote == null);
			HasAnAlliance.Set(allianceExists);
			if (!allianceExists)
			{
				return;
			}
			var emblemData = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
			AllianceEmblem.Set(emblemData, allianceNote.Name);
		}

		/// <summary>
		/// Marks the wizard's target slot among the items that can be used or powdered.
		/// </summary>
		protected virtual void SetPropertiesForWizard(UserReadGuard user)
		{
			// Collects selectable store slots, then adds the first selectable left and right
			// equipped slot, either of which may be null. Example: one store item and one left
			// item give a count of 2, so HasEnoughItems is true and the store item becomes the
			// target. With no store items but one left item, HasItemsToPowder and HasEnoughItems
			// are false, HasItemsToUse is true, and the left slot becomes the target.
			var itemsToPowder = MainStore.Slots.List.Where((s) => s.CanBeSelected).ToList();
			HasItemsToPowder.Set(itemsToPowder.Count > 0);
			itemsToPowder.Add(LeftSlots.List.FirstOrDefault(s => s.CanBeSelected));
			itemsToPowder.Add(RightSlots.List.FirstOrDefault(s => s.CanBeSelected));
			HasEnoughItems.Set(HasItemsToPowder && itemsToPowder.Count(i => i != null && i.CanBeSelected) >= 2);
			HasItemsToUse.Set(HasItemsToPowder || itemsToPowder.Count(i => i != null && i.CanBeSelected) > 0);
			if (HasItemsToUse)
			{
				var firstAvaliableItem = itemsToPowder.FirstOrDefault(s => s != null && s.CanBeSelected);
				if (firstAvaliableItem != null)
				{
					firstAvaliableItem.MarkAsWizardTarget(true);
				}
			}
		}

		private void SetCurrentUserInfo(UserReadGuard user)
		{
			MainStore.Set(user, ProcessItemSelection);
			TemporaryStore.Set(user, ProcessItemSelection, MarkAsDirty);
			KeysContext.RefreshContext();
			// Dust is floored before display, so 12.9 shows as 12.
			DustQuantity.Set(Math.Floor(user.Inventory.DustAmount));
			SetKeysQuantity(user);
			TemporaryItemQuantity.Set(user.Inventory.GetTemporaryItemQuantity());
			StoreItemQuantity.Set(user.Inventory.GetStorageItemQuantity());
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			RefreshBreaker(user);
		}

		private void RefreshBreaker(UserReadGuard user)
		{
			// While an additional destroyer is running, normalized refreshes are enabled so the
			// countdown to its first entry, minus the current UTC time, is redrawn. Otherwise they
			// are switched off.
			var additionalDestroyers = user.InventoryDestroyers == null ? null : user.InventoryDestroyers.GetAdditional();
			if (additionalDestroyers != null && additionalDestroyers.Count > 0)
			{
				Subscriber.EnableOnNormalized(user);
				BreakerInfo.Set(FormatHelper.GetDateTimeString(additionalDestroyers[0] - DateTime.UtcNow, DateFormatModes.Full, false, false, false, false));
			}
			else
			{
				Subscriber.DisableOnNormalized();
				var items = BlackMarketItemsProvider.GetDestroyerItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
				// Offers activation only when the user owns destroyer items and the additional
				// limit is not reached, then falls back to pointing at a first-deposit pack, then
				// clears the text.
				if (items.Any() && user.InventoryDestroyers != null && !user.InventoryDestroyers.MaxAdditionalDestroyersCountReached())
				{
					BreakerInfo.SetLocalizedValue("controls-actionPanel-build-activateWorkerAction");
				}
				else if (HasBreakerInPack(user))
				{
					BreakerInfo.SetLocalizedValue("forms-userInfo-destroyerInfo-getDestroyer");
				}
				else
				{
					BreakerInfo.Set(null);
				}
			}
		}



		private IEnumerable<InventorySlotItem.State> SetSlots(bool isLeft, UserGameData gameData)
		{
			// Skips the first unknownSlots.Count active slots and splits the rest at total/2 +
			// unknown/2. Example: 10 active slots with 2 lacking item groups give left indices 2
			// to 5 and right indices 6 to 9. The iterator is lazy, so static data is read when the
			// list enumerates it.
			var staticSlots = StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Active).ToList();
			var unknownSlots = staticSlots.Where(s => s.InventoryItemGroups == null || s.InventoryItemGroups.Count == 0).ToList();
			var start = isLeft ? unknownSlots.Count : staticSlots.Count / 2 + unknownSlots.Count / 2;
			var end = isLeft ? staticSlots.Count / 2 + unknownSlots.Count / 2 : staticSlots.Count;
			for (var i = start; i < end; i++)
			{
				yield return GetNewItem(staticSlots[i], gameData);
			}
		}

		private InventorySlotItem.State GetNewItem(InventorySlotInfo info, UserGameData gameData)
		{
			// Each equipped slot reports clicks to ProcessItemSelection, like the store slots do.
			return new InventorySlotItem.State
			{
				SlotInfo = info,
				OnClick = ProcessItemSelection,
				SlotKind = InventorySlotKind.Active,
				GameData = gameData,
				IsCurrentUser = _isCurrentUser
			};
		}



		private void SetKeysQuantity(UserReadGuard user)
		{
			var count = 0;
			// Sums the user's owned count over every black market item of the inventory-key type.
			foreach (var instance in BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.InventoryKeyItems))
			{
				var blackMarketItemInfoId = instance.Id;
				count += user.BlackMarket.GetItemsCount(blackMarketItemInfoId);
			}
			KeysQuantity.Set(count);
		}

		private void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			// Stores apply the predicate only when enabled, while equipped slots are always all
			// deselected, whatever the predicate.
			if (MainStore.Enabled)
			{
				MainStore.DeselectByCondition(predicate);
			}
			if (TemporaryStore.Enabled)
			{
				TemporaryStore.DeselectByCondition(predicate);
			}
			var slots = LeftSlots.List.Concat(RightSlots.List);
			foreach (var slotInfo in slots)
			{
				slotInfo.Deselect();
			}
		}

		protected virtual void ProcessItemSelection(InventorySlotItem item)
		{
			// A null, locked or empty slot clears every selection; otherwise only slots with a
			// different SlotId are deselected.
			if (item == null || item.Locked || !item.ContainsItem)
			{
				DeselectByCondition(s => true);
			}
			else
			{
				DeselectByCondition(s => s.SlotId != item.SlotId);
			}
			ShowChestInfo.Set(item != null && item.ContainsChest);
			ShowItemInfo.Set(item != null && item.ContainsItem);
			// A null item, as sent by OnCloseInfoView, only hides the panels and leaves ShowKeys
			// as it was.
			if (item == null)
			{
				return;
			}
			ShowKeys.Set(false);
			if (ShowChestInfo)
			{
				ChestInfoContext.Set(item.InventoryItemId, OnCloseInfoView);
			}
			if (ShowItemInfo)
			{
				ItemInfoContext.Set(item.InventoryItemId, MarkAsDirty, OnCloseInfoView);
			}
		}

		private void SelectItemForComparison(long itemId)
		{
			// Negative ids are ignored, and only equipped slots are searched for the match.
			if (itemId < 0L)
			{
				return;
			}
			var info = LeftSlots.List.Concat(RightSlots.List).FirstOrDefault(i => i.InventoryItemId == itemId);
			if (info != null)
			{
				info.SelectedForComparison.Set(true);
			}
		}

		private static bool HasBreakerInPack(UserReadGuard user)
		{
			return GetBreakerInPack(user) != null;
		}

		private static int? GetBreakerInPack(UserReadGuard user)
		{
			var list = user.Quests.GetFirstDepositStates();
			foreach (var state in list)
			{
				// Returns the first match across first-deposit quests, checking 7002 before 7004
				// within each quest.
				if (user.Quests[state.QuestId].Bonuses.BlackMarketItems.ContainsKey(7002))
				{
					return 7002;
				}
				if (user.Quests[state.QuestId].Bonuses.BlackMarketItems.ContainsKey(7004))
				{
					return 7004;
				}
			}
			return null;
		}



		private void OnCloseInfoView()
		{
			ProcessItemSelection(null);
		}

		public void OnSort()
		{
			var itemsList = new List<InventorySlotItem>();
			// Scanning stops at the first locked slot, after that slot has itself been checked for
			// contents.
			for (var i = 0; i < MainStore.Slots.Count; i++)
			{
				if (MainStore.Slots.List[i].ContainsChest || MainStore.Slots.List[i].ContainsItem)
				{
					itemsList.Add(MainStore.Slots.List[i]);
				}
				if (MainStore.Slots.List[i].Locked)
				{
					break;
				}
			}
			if (itemsList.Count <= 1)
			{
				return;
			}
			var itemIndex = new Dictionary<long, int>();
			// Puts chests before other items, then orders by descending rareness. List.Sort is
			// unstable, so equal items may swap.
			itemsList.Sort((a, b) =>
			{
				if (!a.ContainsChest && b.ContainsChest)
				{
					return 1;
				}
				if (a.ContainsChest && !b.ContainsChest)
				{
					return -1;
				}
				if (b.Rareness > a.Rareness)
				{
					return 1;
				}
				if (b.Rareness < a.Rareness)
				{
					return -1;
				}
				if (a.Rareness == b.Rareness)
				{
					return 0;
				}
				if (a.CurrentLevel == b.CurrentLevel)
				{
					return 0;
				}
				return b.CurrentLevel > a.CurrentLevel ? 1 : -1;
			});
			for (var j = 0; j < itemsList.Count; j++)
			{
				// The j-th sorted item goes to the j-th main store slot, packing items into the
				// leading slots. Dictionary.Add throws if one InventoryItemId appears twice.
				itemIndex.Add(itemsList[j].InventoryItemId, MainStore.Slots.List[j].SlotId);
			}
			var cmd = new ReorderInventoryCmd(itemIndex);
			cmd.IfOk(c => MarkAsDirty()).Execute();
		}

		public void OnChangeName()
		{
			AppViewModel.Popups.Open(PopupType.ChangeNamePopup);
		}

		public void OnChangeCharacter()
		{
			AppViewModel.Forms.Open(FormType.ChooseCharacterForm);
		}

		public virtual void OnOpenKeysInfo()
		{
			ShowKeys.Set(!ShowKeys);
		}

		public void GoToBlackMarket()
		{
			AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Artefacts));
		}

		public void BreakerClick()
		{
			using (var readGuard = AppModel.ReadUserOrUseCurrent())
			{
				var user = readGuard;
				// Returns early once the limit of additional destroyers is reached; otherwise uses
				// owned destroyer items or opens the pack form for a first-deposit pack that
				// grants one.
				var count = user.InventoryDestroyers.MaxAdditionalDestroyersCountReached();
				if (count)
				{
					return;
				}
				var items = BlackMarketItemsProvider.GetDestroyerItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
				if (items.Any())
				{
					var state = new ConstructionWorkerHelper.State(ConstructionWorkerHelper.WorkerTypes.DestroyWorker, true);
					ConstructionWorkerHelper.BuyAndUseWorker(user, state);
				}
				else
				{
					var breakerInPack = GetBreakerInPack(user);
					if (breakerInPack != null)
					{
						AppViewModel.Forms.Open(FormType.AggressivePacksForm, new AggressivePacksFormContext.State(breakerInPack, (Action)null));
					}
				}
			}
		}



		public override UserInfoBaseContext.Tab Data
		{
			get
			{
				// Fixed identity of this page within the user-info screen's tabs.
				return UserInfoBaseContext.Tab.Inventory;
			}
		}



		/// <summary>
		/// Indices of the Tabs pages; Set casts these to int for Tabs.Index.
		/// </summary>
		private enum Tab
		{
			Bonuses,
			MainStore,
			TemporaryStore
		}
	}
}
