using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	/// <summary>
	/// Alliance city rules shared by the map, the city forms and the popups: founding and moving
	/// the city, its look on the map, technology bonuses and who may act on it.
	/// </summary>
	public static class AllianceCityHelper
	{
		/// <summary>
		/// Founds the alliance city at pos. Once founded, the free city places shown on the map are
		/// hidden unless the caller keeps them.
		/// </summary>
		public static void CreateCity(MapPos pos, bool hideCityPlaces = true)
		{
			var cmd = new CreateAllianceCityCmd(pos);
			if (hideCityPlaces)
			{
				cmd.IfOk(_ => AppViewModel<MainSceneManager>.Impl.HideAllianceCityPlaces());
			}
			cmd.Execute();
		}

		/// <summary>
		/// Runs useTeleport when the user may move the city and holds a city teleport. Without the
		/// item the teleport offer opens instead, and it runs useTeleport once the item is bought.
		/// Returns whether useTeleport ran.
		/// </summary>
		public static bool UseCityTeleport<TState>(Action useTeleport)
			where TState : BaseTeleportationUnavailablePopupContext<TState>.BaseState, new()
		{
			bool hasItem;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (!user.Alliance.City.HasCityPermissions())
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("popups-allianceCityTeleportPopupContext-permissionsAlert"),
						DialogResult.Ok);
					return false;
				}

				var item = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.AllianceCityTeleport);
				hasItem = item != null && user.BlackMarket.HasItems(item);
			}

			if (hasItem)
			{
				useTeleport();
				return true;
			}

			AppViewModel.Popups.Open(PopupType.TeleportationUnavailablePopup, new TState
			{
				InfoType = TeleportInfoType.AllianceCityTeleport,
				OnUseACTeleportAction = useTeleport
			});
			return false;
		}

		/// <summary>
		/// The picture of the city on the map and in lists, chosen by its level.
		/// </summary>
		public static int GetCityStateIndex(LocationNote note)
		{
			return StaticData.Current.AllianceCityData.GetCityStateByLevel(note.CityInfo.Level);
		}

		/// <summary>
		/// The percent a city technology gives at a level (1-based); 0 at level 0 or past the last
		/// level. Which percent depends on the technology: consumption, speed, defence or attack.
		/// </summary>
		public static double GetBonusValue(AllianceCityTechnologyType type, int level)
		{
			var info = level > 0 ? type.GetLevelInfo(level - 1) : null;
			if (info == null)
			{
				return 0;
			}

			switch (type.Id)
			{
				case AllianceCityTechId.ConsumptionBonus:
					return info.TroopsResourcesConsumptionBonusPercent;
				case AllianceCityTechId.UnitSpeed:
					return info.TroopsMovementSpeedBonusPercent;
				case AllianceCityTechId.DefenceBonusInfantry:
				case AllianceCityTechId.DefenceBonusArmoured:
				case AllianceCityTechId.DefenceBonusArtillery:
				case AllianceCityTechId.DefenceBonusAir:
					return info.TroopsDefenceBonusPercent;
				default:
					return info.TroopsAttackBonusPercent;
			}
		}

		/// <summary>
		/// Upgrading the city and its technologies takes the city permissions of the member's rank.
		/// </summary>
		public static bool GetIfCanUpgrade(UserReadGuard user)
		{
			return user.Alliance.City.HasCityPermissions();
		}

		/// <summary>
		/// True when the city stands at or below the lowest level its downgrades may reach, so an
		/// attack burns nothing more.
		/// </summary>
		public static bool IsBurnLevel(LocationNote note)
		{
			if (note == null || note.CityInfo == null)
			{
				return false;
			}
			var levelInfo = StaticData.Current.AllianceCityData.GetCityLevelInfo(note.CityInfo.Level);
			return levelInfo != null && note.CityInfo.Level <= levelInfo.MinDowngradeLevel;
		}

		/// <summary>
		/// True while the alliance is being dissolved: the user's own by its deletion flag, any
		/// other by the deletion time of its note.
		/// </summary>
		public static bool IsAllianceDissolve(long allianceId)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (user.Alliance.UserAllianceId == allianceId)
				{
					return user.Alliance.DeletionInProgress;
				}
			}

			var note = AppModel.AllianceNotes[allianceId];
			return note != null && note.DeletionTime.HasValue;
		}

		public static bool IsUserTrial()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				return user.Alliance.UserIsTrial;
			}
		}
	}
}
