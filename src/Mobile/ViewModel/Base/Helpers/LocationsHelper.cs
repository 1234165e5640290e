/*
 * Static helpers that support location screens: localized map coordinate strings, tower radius and
 * defence values, mine and raid-location checks, recalling troops from a dynamic mine, and
 * garrison troop lists for emitters and alliance cities. Some methods use a UserReadGuard from the
 * caller; others open their own through AppModel.ReadUserOrUseCurrent and dispose it before
 * opening a dialog, opening a form or executing a command. Garrison lists are built in a chain:
 * PrepareLocationUnitsForClient orders the units, GetLocationGarrisonUnitsList merges general
 * categories with the ally contexts from CreateAllyUnitsContexts, then filters the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	public static class LocationsHelper
	{
		/// <summary>
		/// Used by GetTowerDefenceBonus, so a level 4 tower gives 4 * 5 = 20.
		/// </summary>
		public const int DefBonusPerLevel = 5;
		public const int TowerUpgradesCountPerLevel = 100;

		public static string GetMapPosString(MapPos mapPos)
		{
			// A null position still yields a labelled string, with "??" in place of both
			// coordinates.
			return mapPos != null ? GetMapPosString(mapPos.X, mapPos.Y) : GetMapPosString("??", "??");
		}

		public static string GetMapPosString(int x, int y)
		{
			// The result is the localized X label, x, a semicolon, the localized Y label, then y;
			// for example (10, 20) gives X-label + "10;" + Y-label + "20".
			return string.Format("{0}{1};{2}{3}", 
				Localizer.Instance.Localize("forms-common-mapPosX"), x,
				Localizer.Instance.Localize("forms-common-mapPosY"), y);
		}

		public static string GetMapPosString(string x, string y)
		{
			return string.Format("{0}{1};{2}{3}",
				Localizer.Instance.Localize("forms-common-mapPosX"), x,
				Localizer.Instance.Localize("forms-common-mapPosY"), y);
		}

		public static int GetTowerInfluenceRadius(int level)
		{
			// Radius grows linearly with level, so level 0 gives 0 whatever the static coefficient
			// is.
			return  level * StaticData.Current.TowerData.InfluenceRadiusCoeff;
		}

        public static int GetTowerDefenceBonus(int level)
		{
			return level * DefBonusPerLevel;
		}

		public static string GetLocationName(LocationNote location)
		{
			if (location == null)
				return string.Empty;

			// Dynamic mines take their displayed name from static mine type data, keyed by
			// MineInfo.TypeId, which must be non-null here; an unknown type gives an empty string.
			if (location.IsDynamicMine)
			{
				MineType type = StaticData.Current.MineData.GetMineType(location.MineInfo.TypeId);
				return type != null ? type.TypeName : string.Empty;
			}
			else
			{
				return location.Name;
			}

		}

		public static bool CheckRaidLocationExistance(UserReadGuard user)
		{
			// Only open locations that have a Type count, and a null Locations collection gives
			// false.
			var locations = user.Raids.Locations != null ? user.Raids.Locations.Where(loc => !loc.Closed && loc.Type != null) : null;
			return locations != null && locations.Any();
		}

		public static bool IsAvailable(RaidLocation location)
		{
			// A story raid, meaning one with StoryInfo set, is available only while the story
			// raids feature flag is on.
			return (location != null) && !location.Closed && (location.Type != null) && ((location.StoryInfo == null) || AppModel.Settings.Features.StoryRaidsEnabled);
		}

		public static void CollectResourcesFromDynamicMine(long locationId, Action onOkAction = null)
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("items-dynamicMine-onSend"), DialogResult.Yes | DialogResult.No, true, result =>
			{
				// Any answer other than Yes cancels the recall.
				if (result != DialogResult.Yes)
					return;

				Unit unit;
				MapPos mapPos;
				// Looks up this user's first troop unit in another sector that targets the mine;
				// the guard is disposed before the command is sent.
				using (var readGuard = AppModel.ReadUserOrUseCurrent())
				{
					unit = readGuard.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InOtherSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.All)
						.FirstOrDefault(u => u.TargetLocationId == locationId);
					mapPos = readGuard.MapPos;
				}

				// With no unit at the mine there is nothing to recall.
				if (unit == null)
					return;

				// Sending the same troops with a Return order recalls the whole unit.
				var troopsPayload = new TroopsPayload
				{
					Order = TroopsOrderId.Return,
					Troops = unit.TroopsPayload.Troops
				};

				var mapObjectPos = mapPos;
				// The target is passed as the negated location id, and onOkAction runs only when
				// the command reports success.
				var gameCmd = new UnitSendCmd(AppModel.UserId, -locationId, null, troopsPayload, MapObjectTypeId.UserOrLocation, null, mapObjectPos, null)
					.IfOk((IGameCmd cmd) =>
					{
						if (onOkAction != null)
							onOkAction();
					});
				gameCmd.Execute();
			}, buttonColor: ButtonColor.Red);
		}

		public static TimeSpan GetTimeLeftToNextday(UserReadGuard user)
		{
			var userTime = user.Normalization.Time;
			// Start of the next UTC day on server time, from which the user's normalization time
			// is subtracted.
			var utc = AppModel.ServerTime.UtcNow.Date.AddDays(1);
			var diff = utc - userTime;
			return diff;
		}

		public static int GetRaidLocationsCount(UserReadGuard user)
		{
			// Unlike CheckRaidLocationExistance, locations without a Type still count, as long as
			// they are open.
			return user.Raids.Locations == null ? 0 : user.Raids.Locations.Count(l => !l.Closed);
		}

		public static int GetMineCount(UserReadGuard user)
		{
			// A null radar cache counts as no mines; otherwise the count comes from the available
			// mine notes rather than from the cached ids.
			var minesIds = user.Locations.CachedRadarLocationsIds;
			if (minesIds == null)
				return 0;

			int count = AppModel.LocationNotes
                .GetAvailableMines()
				.Count(note => note.IsMine);

			return count;
		}

		public static string GetMineLevelTypeIndex(int kind, int level)
		{
			// The level is 1-based but the index is 0-based: kind 2, level 3 gives "2_2".
			return string.Format("{0}_{1}", kind, level - 1);
		}

		public static double GetMineResourcesCount(Location location)
		{
			// Any missing link in the chain down to DynamicMineData yields 0.
			return location == null 
				|| location.GameData == null
				|| location.GameData.MineData == null
				|| location.GameData.MineData.DynamicMineData == null
				? 0 : location.GameData.MineData.DynamicMineData.Resources;
		}

		public static double GetMineResourcesCount(LocationNote locationNote)
		{
			// A missing note, missing MineInfo or null Resources all yield 0.
			return locationNote == null || locationNote.MineInfo == null ? 0 : (locationNote.MineInfo.Resources ?? 0);
		}

		/// <summary>
		/// Checks that the counts match and that every item of fst is in scd, ignoring order; with
		/// repeated values, {1,1,2} and {1,2,2} also compare equal.
		/// </summary>
		public static bool IsEqual(ICollection<long> fst, ICollection<long> scd)
		{
			if (fst.Count != scd.Count)
				return false;

			foreach (var item in fst)
			{
				if (!scd.Contains(item))
					return false;
			}

			return true;
		}

		public static int GetAllyTroopsInEmitterAmount(Location location, bool onlyThisUser)
		{
			// Expects location.GameData.WorldData to be non-null.
			return GetAllyTroopsAmount(location.GameData.WorldData.Units, onlyThisUser);
		}

		public static int GetAllyTroopsAmount(IEnumerable<Unit> locationUnits, bool onlyThisUser)
		{
			if (locationUnits == null)
				return 0;

			int troopsCount = 0;

			// Keeps only units that have a state in the target sector and, when onlyThisUser is
			// set, only units owned by the current user.
			var users =
				locationUnits.Where(
						unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId))
					.ToList();
			if (users.Count == 0)
				return troopsCount;

			foreach (var user in users)
			{
				// Sums the per-type counts across all kept units: units holding {a:3, b:2} and
				// {a:5} give 10.
				foreach (var countByType in user.TroopsPayload.Troops.CountByType)
					troopsCount += (int)countByType.Value;
			}

			return troopsCount;
		}

		/// <summary>
		/// Own ally units come first, then, except for low-rank users, every ally unit, with the
		/// first item carrying the combined Foreign parameters.
		/// </summary>
		private static IEnumerable<TroopInSectorItemContext.Params> CreateAllyUnitsContexts(UserReadGuard user,
			List<Unit> locationUnits, bool isLowRank, TroopsHelpers.TroopsFilterCategories filterCategory, Action loadLocation)
		{
			var unitsList = new List<TroopInSectorItemContext.Params>();

			var yoursAllyUnits = UnitHelper.GetYoursAllyUnits(locationUnits);
			var allAllyUnits = UnitHelper.GetAllyUnits(locationUnits);
			bool isAllyUnitsExists = allAllyUnits.Count != 0;
			bool isYoursAllyExists = yoursAllyUnits.Count > 0;

			// True when the user has no ally units of their own and is either low rank or sees no
			// ally units at all.
			var emptySelectedAllyItem = !isYoursAllyExists && (isLowRank || !isAllyUnitsExists);

			if (isYoursAllyExists)
				unitsList.AddRange(UnitHelper.CreateAllyUnitsList(user, yoursAllyUnits, filterCategory, loadLocation, true, !isAllyUnitsExists));

			// Not low rank and no units anywhere: for example 0 own and 0 ally units returns the
			// empty list.
			if (emptySelectedAllyItem && !isLowRank)
			{
				return unitsList;
			}
			else
			{
				// Low-rank users see only their own units.
				if (isLowRank)	
					return unitsList;

				unitsList.AddRange(UnitHelper.CreateAllyUnitsList(user, allAllyUnits, filterCategory, loadLocation, !isYoursAllyExists,
					true));
				if (unitsList.Count > 0)
				{
					// The first item describes the whole garrison: the union of own and all ally
					// units, owned as Foreign.
					unitsList[0].TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters
					{
						Owner = TroopsOwnerType.Foreign,
						Units = yoursAllyUnits.Union(allAllyUnits)
					};
				}
			}
			return unitsList;
		}

		public static IEnumerable<TroopInSectorItemContext.Params> GetEmitterGarrisonUnitsList(UserReadGuard user, Location location, Action loadLocation)
		{
			if (location == null)
				return null;
			
			// The user's own units for this location come from user.Units, not from the location
			// data.
			var units = PrepareLocationUnitsForClient(user, location);

			return GetLocationGarrisonUnitsList(user, units.ToList(), location.Id, loadLocation, true);

		}

		public static IEnumerable<TroopInSectorItemContext.Params> GetAllianceCityGarrisonUnitsList(UserReadGuard user, List<Unit> units, long locationId)
		{
			if (units == null )
				return null;

			var locationUnits = PrepareLocationUnitsForClient(user, units, locationId);
			return GetLocationGarrisonUnitsList(user, locationUnits.ToList(), locationId, null, false);

		}

		private static IEnumerable<TroopInSectorItemContext.Params> GetLocationGarrisonUnitsList(UserReadGuard user, List<Unit> units, long locationId, Action loadLocation, bool isEmitter)
		{
			if (units == null || units.Count == 0)
				return null;

			// The isEmitter flag picks the emitter or the alliance city category for both the ally
			// and the general lists.
			TroopsHelpers.TroopsFilterCategories userCategory = (TroopsHelpers.TroopsFilterCategories)(isEmitter ? TroopsHelpers.TroopsFilterCategories.AllyUnitInEmitter : TroopsHelpers.TroopsFilterCategories.AllyUnitInAllianceCity);
			TroopsHelpers.TroopsFilterCategories generalCategory = (TroopsHelpers.TroopsFilterCategories)(isEmitter ? TroopsHelpers.TroopsFilterCategories.AllUnitsInEmitter : TroopsHelpers.TroopsFilterCategories.AllUnitsInAllianceCity);
			// Low-rank users skip the general troop categories and see only the ally contexts.
			bool hasLowRank = user.Alliance.HasOneOfThreeLowRangs;

			IEnumerable<TroopInSectorItemContext.Params> unitsListContexts = CreateAllyUnitsContexts(user, units, hasLowRank, userCategory, loadLocation);

		    IEnumerable<TroopInSectorItemContext.Params> generalTroopsCategories = UnitHelper.GetEmitterGeneralTroopsCategories(units, locationId, hasLowRank, generalCategory);

            IEnumerable<TroopInSectorItemContext.Params> unitsInEmitter = hasLowRank ? unitsListContexts : generalTroopsCategories.Concat(unitsListContexts);

		    var unitsList = unitsInEmitter.ToList();
		    // If a warning message item is present, EmptyUnitInfo items are left out so both do
		    // not appear together.
		    var emtyUnitInfo = unitsList.FirstOrDefault(data => data.ItemUsageType == TroopInSectorItemContext.UsageType.WarningMessage);
            var emitterUnits = emtyUnitInfo != null ? unitsList.Where(data => data.ItemUsageType != TroopInSectorItemContext.UsageType.EmptyUnitInfo) : unitsList;

            return emitterUnits;
		}
		 
		/// <summary>
		/// Prepares location units to the presentation on the client.
		/// Units in the current location goes down to the end of the list. 
		/// Others units goes up to the start of the list.  
		/// </summary>
		/// <returns>Units list for the presentation on the client.</returns>
		public static IEnumerable<Unit> PrepareLocationUnitsForClient(UserReadGuard user, Location location)
		{
			return PrepareLocationUnitsForClient(user, location.GameData.WorldData.Units, location.Id);
		}

		public static IEnumerable<Unit> PrepareLocationUnitsForClient(UserReadGuard user, IEnumerable<Unit> units, long locationId)
		{
			Predicate<Unit> unitInCurrentLocationPredicate = u => u.OwnerUserId == user.Id &&
																  u.TargetIsLocation && u.TargetLocationId == locationId;
			var locationUnits = new List<Unit>();
			var myUnits = user.Units.Get();
			// Other units go first; any of this user's units aimed at this location in the input
			// are replaced by the user's own records appended at the end.
			locationUnits.AddRange(units.Where(u => !unitInCurrentLocationPredicate(u)));
			locationUnits.AddRange(myUnits.Where(u => unitInCurrentLocationPredicate(u)));
			return locationUnits;
		}

		public static bool ValidateMineAttackerLevel(int userLevel, int? maxLevel, int? minLevel)
		{
			if (maxLevel != null)
			{
				// The bounds are inclusive: with a maximum of 10, level 10 passes and level 11
				// shows the red message and fails.
				if (maxLevel.HasValue && userLevel > maxLevel.Value)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-dynamicMine-userlevelValidation-tooHeightLevel", maxLevel), DialogResult.Ok, true,
						buttonColor: ButtonColor.Red);
					return false;

				}
			}

			if (minLevel != null)
			{
				// With a minimum of 5, level 4 fails and level 5 passes.
				if (minLevel.HasValue && userLevel < minLevel.Value)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("common-dynamicMine-userlevelValidation-tooLowLevel", minLevel), DialogResult.Ok, true,
						buttonColor: ButtonColor.Red);
					return false;
				}
			}

			return true;
		}

		public static bool ValidateMineAttackerLevel(UserRef<Location> locationRef, long locationId)
		{
			int userLevel;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				userLevel = user.Experience.Level;
			}

			int? maxLevel = null;
			int? minLevel = null;

			// Limits come from the loaded location's mine data when the reference is set,
			// otherwise from the location notes; if neither has mine data both stay null and the
			// check passes.
			if (!locationRef.IsNull)
			{
                using (UserReadGuard readGuard = AppModel.ReadUserOrUseCurrent()) {
					var location = locationRef.Get(readGuard);
					if (location != null)
					{
						if (location.GameData != null && location.GameData.MineData != null)
						{
							minLevel = location.GameData.MineData.AttackersMinimalLevel;
							maxLevel = location.GameData.MineData.AttackersMaximalLevel;
						}
					}
				}
			}
			else
			{
				var notes = AppModel.LocationNotes[locationId];
				if (notes != null && notes.MineInfo != null)
				{
					minLevel = notes.MineInfo.AttackersMinimalLevel;
					maxLevel = notes.MineInfo.AttackersMaximalLevel;
				}
			}

			return ValidateMineAttackerLevel(userLevel, maxLevel, minLevel);
		}

		public static void Send(long? locationId, TroopsHelpers.TroopsFilterCategories filterCategory, TroopsOrderId orderId)
		{

			if (locationId == null)
				return;

		    using (var user = AppModel.ReadUserOrUseCurrent())
		    {
		        // No form opens unless the user is on the map; the guard is released before the
		        // form opens.
		        if (!TroopsSendingHelper.IfUserOnMap(user))
		            return;
			}

		    // The form is prefiltered to this target and the current user, showing all troop kinds
		    // in the given category.
		    AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsHelpers.TroopsFilterHelper.FilterSettings
				{
					TargetId = locationId,
					OwnerId = AppModel.UserId,
				},
				Filter = new TroopsHelpers.TroopsFilterHelper.Filter { CategoryFilter = filterCategory, KindIdfilter = TroopsKindId.All},

				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public static bool ValidateRaidLocationsCount(UserReadGuard user)
		{
			var locationCount = user.Raids.GetActiveRaidLocationsCount();
			var maxWonLevel = user.Raids.MaxWonLevel;
			var maxLocationCount = StaticData.Current.MaxActiveLocations;
			// Raid locations also require a MaxWonLevel of at least 4: with MaxWonLevel 3 the
			// result is false whatever the count.
			var isMaxLevelEarly = maxWonLevel < 4;

			return locationCount < maxLocationCount && !isMaxLevelEarly;
		}
	}
}
