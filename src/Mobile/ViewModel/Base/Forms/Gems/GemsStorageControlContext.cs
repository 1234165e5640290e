/*
 * Backs the gem storage panel: it lists the player's gems and certain bought chest items, filters
 * them by two dropdowns (attack or defence, and troop group), sorts them and builds one list item
 * per entry. Set must run first, because Refresh does nothing while the mode is still None (0).
 * Refresh and both dropdown handlers take the same path: GetGemsItems collects the data,
 * GemItemsFiltering filters and sorts it, and FillCollectionGemItems builds the items and the
 * empty-list text. The gem lab's level is cached by Refresh and shared by the filtering and
 * item-building steps. The mode also decides which gem level is checked for activation.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
	public class GemsStorageControlContext : RefreshableContext, ISettableContext<GemsStorageControlContext.Params>
	{
		public enum State
		{
			None,
			Activation,
			Crafting
		}

		public class Params
		{
			/// <summary>
			/// Stored through an int cast, so None, Activation and Crafting map to 0, 1 and 2.
			/// </summary>
			public GemsStorageControlContext.State StorageState;

			/// <summary>
			/// Passed unchanged to every list item as its selection callback.
			/// </summary>
			public Action<long, int, int> GemSeletedAction;
		}

		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Holds the State value as an int; the rest of the class compares it with 0, 1 and 2.
		/// </summary>
		public readonly IntProperty StorageSate = new IntProperty();

		public readonly DropDownContext GemsTypeDropDownItems = new DropDownContext();

		public readonly DropDownContext GemsPurposeDropDownItems = new DropDownContext();

		public readonly BoolProperty StorageDisabled = new BoolProperty();

		public readonly BoolProperty CraftAllGemsEnabled = new BoolProperty();

		public readonly BoolProperty GemsCollectionEmty = new BoolProperty();

		public readonly ContextList<TrophyItemRegularContext> CollectionGemsItems = new ContextList<TrophyItemRegularContext>();

		public readonly StringProperty GemsCollectionEmtyText = new StringProperty();

		public readonly StringProperty TitleText = new StringProperty();

		private Action<long, int, int> _onGemSelected;

		/// <summary>
		/// The type dropdown's selected index is cast straight to this enum, so the order of
		/// _filterListGemsTypes must match the enum's numeric values.
		/// </summary>
		private GemsHelper.FilterGemTroopsType _filterGemByTroopsType = GemsHelper.FilterGemTroopsType.All;

		/// <summary>
		/// -1 means no troop group filter; any other value is compared with a TroopsGroupId cast to
		/// int.
		/// </summary>
		private int _filterGemByTroopsGroup = -1;

		private readonly string[] _filterListGemsTypes = new string[]
		{
			"forms-troopsInfo-filterAll",
			"forms-troopsInfo-filterAttack",
			"forms-troopsInfo-filterDefense"
		};

		private readonly string[] _filterListGemsPurpose = new string[]
		{
			"forms-troopsInfo-filterAll",
			"forms-unitInfo-troopsGroupInfantry",
			"forms-unitInfo-troopsGroupCavalery",
			"forms-common-troopsOrderIdArtillery",
			"forms-common-troopsOrderIdAerospace"
		};

		/// <summary>
		/// Cached by Refresh and read later by the dropdown handlers, so it keeps the last seen lab
		/// level.
		/// </summary>
		private int _gemLabLevel;

		public void Set(GemsStorageControlContext.Params value)
		{
			this.StorageSate.Set((int)value.StorageState);
			this.TitleText.Set((value.StorageState != GemsStorageControlContext.State.Activation) ? Localizer.Instance.Localize("forms-gems-craftingGemsStorage-title") : Localizer.Instance.Localize("forms-gems-activationGemsStorageTitle"));
			this._onGemSelected = value.GemSeletedAction;
			// Mode and callback only change fields here, so the context is flagged to rebuild its
			// list.
			this.MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			this.Subscriber.Enable(user.Gem.OnChanged);
			this.Subscriber.Enable(user.BlackMarket.ItemsChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Mode None: Set has not been called yet, so there is nothing to show.
			if (this.StorageSate.Value == 0)
			{
				return;
			}
			SceneObject gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab, 0);
			if (gemLab == null)
			{
				// Without a gem lab there is no level to check limits against, so the previous
				// list is left as it is.
				return;
			}
			this._gemLabLevel = gemLab.Level;
			IList<SceneObject> gems;
			Dictionary<int, BmiBox> chests;
			this.GetGemsItems(user, out gems, out chests);
			this.GemItemsFiltering(user, gems, chests);
			// The craft-all button needs Crafting mode and at least AllGemsCraftPairCount pairs;
			// for example, with a setting of 3, two pairs leave it disabled.
			if (this.StorageSate.Value == 2 && gems != null)
			{
				int gemsCraftPairCount = GemsHelper.GetGemsCraftPairCount(user, gems.ToList<SceneObject>());
				this.CraftAllGemsEnabled.Set(gemsCraftPairCount >= AppModel.Settings.Features.AllGemsCraftPairCount);
				return;
			}
			this.CraftAllGemsEnabled.Set(false);
		}

		private void GetGemsItems(UserReadGuard user, out IList<SceneObject> gems, out Dictionary<int, BmiBox> chests)
		{
			gems = user.Gem.Gems;
			DateTime time = user.Normalization.Time;
			// Only bought items with keys 400 to 411 that still have an active count at the user's
			// current time are treated as gem chests.
			chests = (from kvp in user.BlackMarket.BoughtItems
			where kvp.Key >= 400 && kvp.Key <= 411 && kvp.Value.GetAciveCount(time) > 0
			select kvp).ToDictionary((KeyValuePair<int, BmiBox> kvp) => kvp.Key, (KeyValuePair<int, BmiBox> kvp) => kvp.Value);
		}

		private void FillCollectionGemItems(UserReadGuard user, List<SceneObject> gems, Dictionary<int, BmiBox> chests)
		{
			IEnumerable<GemsHelper.GemVo> gemsVoList = GemsHelper.GetGemsVoList(user, gems, chests, null);
			this.CollectionGemsItems.Set(user, gemsVoList.Select((GemsHelper.GemVo gemVo, int index) => new Parameters
			{
				GemId = gemVo.Id,
				TypeId = gemVo.TypeId,
				GemLevel = gemVo.Level,
				OnGemSelected = this._onGemSelected,
				Count = gemVo.Count,
				Trophy = gemVo.Type,
				GemActivationAllowed = GemsHelper.GetGemActivationState(this._gemLabLevel, (this.StorageSate.Value != 1) ? (gemVo.Level + 1) : gemVo.Level),
				Index = index
			}));
			// Nothing owned at all gets the first text; owned items that were all filtered out get
			// the second.
			if ((gems == null || gems.Count == 0) && (chests == null || chests.Count == 0))
			{
				this.GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText"));
				this.GemsCollectionEmty.Set(true);
				return;
			}
			if (this.CollectionGemsItems.Count == 0)
			{
				this.GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText2"));
				this.GemsCollectionEmty.Set(true);
				return;
			}
			this.GemsCollectionEmty.Set(false);
		}

		protected override void OnEnabled()
		{
			this.GemsTypeDropDownItems.Set(this._filterListGemsTypes, 0, true, true);
			this.GemsPurposeDropDownItems.Set(this._filterListGemsPurpose, 0, true, true);
			this.GemsTypeDropDownItems.OnItemSelected += new Action(this.OnGemsTypeSelected);
			this.GemsPurposeDropDownItems.OnItemSelected += new Action(this.OnGemsPurposeSelected);
		}

		private void GemItemsFiltering(UserReadGuard user, IList<SceneObject> gems, Dictionary<int, BmiBox> chests)
		{
			List<SceneObject> filteredGems = null;
			if (gems != null && gems.Count > 0)
			{
				// filteredGems stays null when there are no gems, and the later steps allow for
				// that.
				filteredGems = (from gem in gems
				where this.SendGemsToFiltering(gem)
				select gem).ToList<SceneObject>();
			}
			SceneObjectType objectType = StaticData.GetObjectType(BuildingTypeId.BuildingIdGemsLab);
			int? gemCraftLevelLimit = objectType.BuildingInfo.GetLevelInfo(this._gemLabLevel).GemCraftLevelLimit;
			if (gemCraftLevelLimit == null)
			{
				// The lab level must define a craft level limit, or sorting has no bound.
				throw new NullReferenceException("GemLab crafting level limit info missing!");
			}
			// In Activation the bound is the lab's limit; in Crafting it is one lower. For
			// example, a limit of 5 gives 5 or 4.
			int gemLevelHighest = (this.StorageSate.Value != 1) ? (gemCraftLevelLimit.Value - 1) : gemCraftLevelLimit.Value;
			if (filteredGems != null)
			{
				filteredGems.Sort((SceneObject gem1, SceneObject gem2) => GemsHelper.SortGemsByInfluenceType(gem1, gem2, gemLevelHighest));
			}
			List<int> chestIds = chests.Keys.ToList<int>();
			chestIds.Sort(new Comparison<int>(GemsHelper.SortGemChestsRemovalsByTypeId));
			// The dictionary is built in sorted key order so that GetGemsVoList sees the chests in
			// that order.
			Dictionary<int, BmiBox> sortedChests = chestIds.ToDictionary((int key) => key, (int key) => chests[key]);
			this.FillCollectionGemItems(user, filteredGems, sortedChests);
		}

		private bool SendGemsToFiltering(SceneObject gem)
		{
			bool typeMatches = false;
			bool groupMatches = true;
			// A gem counts as attack if its first level's AttackBonus is above zero; every other
			// gem counts as defence.
			bool isAttackGem = gem.Type.GemInfo.LevelInfos.First<GemLevelInfo>().Bonus.AttackBonus > 0.0;
			if (this._filterGemByTroopsType == GemsHelper.FilterGemTroopsType.All)
			{
				typeMatches = true;
			}
			else if (this._filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Attack && isAttackGem)
			{
				typeMatches = true;
			}
			else if (this._filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Deffence && !isAttackGem)
			{
				typeMatches = true;
			}
			if (this._filterGemByTroopsGroup != -1)
			{
				// The group is taken only from the first affected troop type.
				int typeId = gem.Type.GemInfo.AffectedTypes.First<int>();
				SceneObjectType objectType = StaticData.GetObjectType(typeId);
				TroopsGroupId groupId = objectType.TroopsInfo.GroupId;
				groupMatches = (this._filterGemByTroopsGroup == (int)groupId);
			}
			return typeMatches && groupMatches;
		}

		private void OnGemsTypeSelected()
		{
			// Picking the index that is already active skips the rebuild.
			if (this.GemsTypeDropDownItems.Index == (int)this._filterGemByTroopsType)
			{
				return;
			}
			this._filterGemByTroopsType = (GemsHelper.FilterGemTroopsType)this.GemsTypeDropDownItems.Index;
			// Runs from a dropdown event outside Refresh, so it opens its own read guard;
			// CraftAllGemsEnabled is not recomputed here.
			using (UserReadGuard userReadGuard = AppModel.ReadUser())
			{
				IList<SceneObject> gems;
				Dictionary<int, BmiBox> chests;
				this.GetGemsItems(userReadGuard, out gems, out chests);
				this.GemItemsFiltering(userReadGuard, gems, chests);
			}
		}

		private void OnGemsPurposeSelected()
		{
			// Maps the dropdown index to a troop group id: 0 to -1 (all), 1 to 0, 2 to 4, 3 to 2,
			// 4 to 6. Any other index keeps the current filter, and the list is still rebuilt.
			switch (this.GemsPurposeDropDownItems.Index)
			{
			case 0:
				this._filterGemByTroopsGroup = -1;
				break;
			case 1:
				this._filterGemByTroopsGroup = 0;
				break;
			case 2:
				this._filterGemByTroopsGroup = 4;
				break;
			case 3:
				this._filterGemByTroopsGroup = 2;
				break;
			case 4:
				this._filterGemByTroopsGroup = 6;
				break;
			}
			using (UserReadGuard userReadGuard = AppModel.ReadUser())
			{
				IList<SceneObject> gems;
				Dictionary<int, BmiBox> chests;
				this.GetGemsItems(userReadGuard, out gems, out chests);
				this.GemItemsFiltering(userReadGuard, gems, chests);
			}
		}
	}
}
