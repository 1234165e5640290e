/*
 * Reads black market feature flags and numeric limits from sign-in parameter strings. Flags are
 * true only when the exact parameter text is present. Numbers come from a "name:value" parameter
 * found by prefix, and a missing or unparsable value becomes 0.
 */
using System;
using System.Globalization;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	public class BlackMarketSettings
	{
		public readonly bool SellNearestNeededDrawings;
		public readonly bool SellBlackCrystals;
		public readonly bool MoveTroopsToSector;
		public readonly bool SaleableExperienceEnabled;
		public readonly double SaleableExperienceCrystalPrice;
		public readonly int SaleableExperienceMinPrice;
		public readonly int SaleableExperienceMaxLevel;
		public readonly int SaleableExperienceMaxCount;
		public readonly int UsedBlackMarketItemResetDailyLimit;

		public readonly bool EffectAttackPowerBonusEnabled;
		public readonly bool EffectDefensePowerBonusEnabled;
		public readonly bool CeilingPriceRoundingEnabled;
		public readonly bool EffectAttackAndDefensePowerBonusEnabled;
		public readonly bool TemporarySkinsEnabled;

		public BlackMarketSettings(SignInResultDto dto)
		{
			SellBlackCrystals = dto.SignInParameters.Contains("skill_point_black_cristal_enabled");
			SellNearestNeededDrawings = dto.SignInParameters.Contains("sell_nearest_needed_drawings");
			MoveTroopsToSector = dto.SignInParameters.Contains("move_black_market_troops_to_sector");
			EffectAttackPowerBonusEnabled = dto.SignInParameters.Contains("bmi_effect_attack_power_bonus_enabled");
			EffectDefensePowerBonusEnabled = dto.SignInParameters.Contains("bmi_effect_defense_power_bonus_enabled");
			CeilingPriceRoundingEnabled = dto.SignInParameters.Contains("ceiling_price_rounding_enabled");

			SaleableExperienceEnabled = dto.SignInParameters.Contains("saleable_experience_enabled");
			// Value names passed here end with a colon, so the prefix match requires the key
			// followed directly by its separator.
			SaleableExperienceCrystalPrice = ParseDouble(dto, "saleable_experience_crystal_price:");
			SaleableExperienceMinPrice = ParseInt(dto, "saleable_experience_min_price:");
			SaleableExperienceMaxLevel = ParseInt(dto, "saleable_experience_max_level:");
			SaleableExperienceMaxCount = ParseInt(dto, "saleable_experience_max_count:");
			UsedBlackMarketItemResetDailyLimit = ParseInt(dto, "used_blackmarketitem_reset_daily_limit:");
			EffectAttackAndDefensePowerBonusEnabled = dto.SignInParameters.Contains("bmi_effect_attack_defense_enabled");
			TemporarySkinsEnabled = dto.SignInParameters.Contains("temporary_skins_enabled");
		}

		private static int ParseInt(SignInResultDto dto, string name)
		{
			var value = GetValue(dto, name);
			if (value == null)
			{
				return 0;
			}

			int result;
			int.TryParse(value, out result);
			return result;
		}

		private static double ParseDouble(SignInResultDto dto, string name)
		{
			var value = GetValue(dto, name);
			if (value == null)
			{
				return 0;
			}

			double result;
			// Invariant culture makes "0.5" parse as one half under any device locale.
			// AllowThousands also accepts "1,000.5" as 1000.5, and a failed parse leaves 0.
			double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands,
				NumberFormatInfo.InvariantInfo, out result);
			return result;
		}

		private static string GetValue(SignInResultDto dto, string name)
		{
			// Takes the first matching entry and skips null entries.
			var value = dto.SignInParameters.Find(p => p != null && p.StartsWith(name));
			if (value == null)
			{
				return null;
			}

			// Only the part between the first and second colon is used, so "x:5:7" yields "5", and
			// a match with no colon yields null.
			var split = value.Split(':');
			if (split.Length <= 1)
			{
				return null;
			}
			return split[1];
		}
	}
}
