/*
 * Fills an alliance header view from one of two sources. If gameData is given, it supplies the
 * territory, achievements, logo, short name and language; if it is null, those come from the
 * current user's own alliance. Set combines these with the rating arguments and AllianceInfoHelper
 * to build display strings. It then uses the cached alliance and location notes in AppModel to add
 * the emblem and alliance-city influence. GetCityInfo is the private step Set calls to turn a city
 * note and the static city-level table into influence text and a static bonus.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Locations.Notes;

namespace Assets.Mobile.ViewModel.Base.Forms.Alliances
{
	public class AllianceInfoHeaderContext : SimpleContext
	{
		public readonly StringProperty AllianceName       = new StringProperty();
		public readonly StringProperty ShortName          = new StringProperty();
		public readonly IntProperty    RatingPlace        = new IntProperty();
		public readonly StringProperty RatingBonusValue   = new StringProperty();
		public readonly IntProperty    RequiredLevel = new IntProperty();
		public readonly DoubleProperty Influence = new DoubleProperty();
		public readonly StringProperty Territory = new StringProperty();
		public readonly StringProperty PointsForTerritory = new StringProperty();
		public readonly StringProperty BonusForAchievementsText = new StringProperty();
		public readonly StringProperty InfluenceForAchievements = new StringProperty();

		public readonly StringProperty InfluenceByAllianceCity = new StringProperty();
		public readonly IntProperty CityInfluenceBonus = new IntProperty();

		public readonly StringProperty TacticsEffectsBonuses = new StringProperty();
		public readonly IntProperty CountryFlag = new IntProperty();

		public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
		public readonly BoolProperty ShowAreaPower = new BoolProperty();

		public readonly EffectsSimpleContext Effects = new EffectsSimpleContext ();

		public void Set(UserReadGuard user, AllianceGameData gameData, string name, int ratingPlaceValue, double ratingValue, long allianceId)
		{
			// True only when the user is in an alliance whose id equals allianceId. When false,
			// area power is hidden and the required-level block below can run.
			bool isMyAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;
			// A null gameData switches every value in this group to the user's own alliance,
			// whatever allianceId is.
			double occupiedTeritory = gameData != null ? gameData.TowerData.OccupiedTeritoryPure : user.Alliance.Towers.OccupiedTeritoryPure;
			List<AllianceAchievement> gameAchievements = gameData != null ? gameData.AchievementData.Achievements : user.Alliance.Achievement.Achievements;
			string logo = gameData != null ? gameData.AppearanceData.Logo : user.Alliance.Appearance.Logo;
			string shortName = gameData != null ? gameData.AppearanceData.ShortName : user.Alliance.Appearance.ShortName;
			Language countryOwner = gameData != null ? gameData.MembershipData.Language : user.Alliance.Membership.Language;
			CountryFlag.Set((int)countryOwner);

			ShowAreaPower.Set(isMyAlliance);
			// Zero or negative territory leaves the text empty instead of formatting it.
			Territory.Set(occupiedTeritory > 0 ? AllianceInfoHelper.GetAllianceOccupiedTerritoryString(occupiedTeritory) : string.Empty);

			PointsForTerritory.Set(AllianceInfoHelper.GetPointsForTerrytoryString(occupiedTeritory));
			BonusForAchievementsText.Set(AllianceInfoHelper.GetBonusForAchievementsString(occupiedTeritory, allianceId));
			InfluenceForAchievements.Set(AllianceInfoHelper.GetInfluenceForAchievementsString(gameAchievements));

			// Math.Round keeps a double and uses round-half-to-even by default, so 2.5 becomes 2
			// and 3.5 becomes 4.
			var ratingValueInt = Math.Round(ratingValue);

			var tacticsBonus = AllianceInfoHelper.GetBonusForTacticsEffects(user, allianceId, ratingValueInt);
			// The localized tactics line is shown only for a positive bonus; zero or less gives an
			// empty string.
			var bonusTacticsValue = tacticsBonus > 0 ? Localizer.Instance.Localize("forms-allianceInfo-tacticsEffectsBonuses", tacticsBonus) : string.Empty;
			TacticsEffectsBonuses.Set(bonusTacticsValue);

			Influence.Set(ratingValueInt);
			CityInfluenceBonus.Set(isMyAlliance ? user.Alliance.City.GetCityInfluenceBonus() : 0);

			Effects.Set(user, allianceId);

			// The note may be absent. The null-conditional then passes a null city id, and
			// GetCityInfo returns empty text and zero.
			var note = AppModel.AllianceNotes[allianceId];
			string areaInfluence;
			int cityInfluence;
			GetCityInfo(occupiedTeritory, note?.AllianceCityId, out areaInfluence, out cityInfluence);
			InfluenceByAllianceCity.Set(areaInfluence);
			CityInfluenceBonus.Set(cityInfluence);

			// Runs only for another alliance with game data; otherwise RequiredLevel keeps
			// whatever it held before. The level is clamped up to the static minimum, so with a
			// minimum of 5, a required level of 3 shows 5 and a missing value also shows 5.
			if (!isMyAlliance && gameData != null)
			{
				int requredLevel;
				if (gameData.MembershipData.RequiredMemberLevel.HasValue)
				{
					requredLevel = gameData.MembershipData.RequiredMemberLevel.Value;

					if (requredLevel < StaticData.Current.AllianceData.MinimumMemberLevel)
					{
						requredLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
					}
				}
				else
				{
					requredLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
				}

				RequiredLevel.Set(requredLevel);
			}

			// When a note exists, its logo and name override the game-data or user logo. Without a
			// note, the source logo and an empty emblem name are used.
			var allianceNote = AppModel.AllianceNotes[allianceId];
			var noteLogo = allianceNote == null ? logo : allianceNote.Logo;

			AllianceName.Set(name);
			ShortName.Set(shortName);
			// The incoming place is zero-based, so 0 is displayed as 1.
			RatingPlace.Set(ratingPlaceValue + 1);

			var noteEmblemName = allianceNote == null ? string.Empty : allianceNote.Name;
			EmblemContext.Set(noteLogo, allianceId, noteEmblemName);
		}

		/// <summary>
		/// Both outputs start as empty text and zero. Each guard returns with those defaults: no
		/// city id, no location note, a note that is not a city, missing static city data, or a
		/// level past the end of the table.
		/// </summary>
		private void GetCityInfo(double territory, long? cityId, out string techBonus, out int points)
		{
			techBonus = string.Empty;
			points = 0;

			if (!cityId.HasValue)
			{
				return;
			}

			var cityNode = AppModel.LocationNotes[cityId.Value];
			if (cityNode == null || !cityNode.IsCity)
			{
				return;
			}

			// Turns the city's level into a table index: level 3 reads entry 2, and both level 0
			// and level 1 read entry 0.
			var geroLevel = cityNode.CityInfo.Level != 0 ? cityNode.CityInfo.Level - 1 : 0;
			if (StaticData.Current.AllianceCityData == null || StaticData.Current.AllianceCityData.CityLevelInfos.Count <= geroLevel)
			{
				return;
			}

			var cityLevelInfo = StaticData.Current.AllianceCityData.CityLevelInfos[geroLevel];
			if (cityLevelInfo != null)
			{
				// The static bonus is taken only from a non-null entry, but the technology text
				// below is computed either way.
				points = cityLevelInfo.StaticInfluenceBonus;
			}

			var bonus = cityNode.CityInfo.InfluenceByTechnologies;
			// The percentage of territory is truncated toward zero. For example, territory 1234
			// with a bonus of 15 gives 185.1, which becomes 185, and the text reads "185" followed
			// by the localized percentage in brackets. A result of 0 leaves the text empty.
			var influenceInc = (int) (territory * (bonus / 100.0f));
			techBonus = influenceInc > 0 ? string.Format("{0} ({1})", influenceInc, Localizer.Instance.Localize("forms-global-variableWithPercentage", bonus)) : string.Empty;
		}
	}
}
