/*
 * Turns one temporary-skin effect record into display properties for a bonus row. The
 * interface-typed Set picks one of two overloads by runtime type. Regular effects get a localized
 * title and a value text whose format depends on the effect id. Periodic troop effects get a troop
 * type id, possibly remapped, and a quantity text. Each overload writes only its own subset of
 * properties, so any property it skips keeps whatever an earlier Set left there.
 */
using System.Globalization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo
{
	public class TemporarySkinBonusItemContext : SimpleContext, ISettableContext<ITemporarySkinEffectData>, ITemporarySkinBonuseItem
	{
		/// <summary>
		/// Holds the effect id as an int for regular effects, or 0 when the id has no case in the
		/// switch; the periodic-troops path never writes it.
		/// </summary>
		public readonly IntProperty BonusTypeId = new IntProperty();
		/// <summary>
		/// Set only by the periodic-troops path: the regular counterpart of the troop type when a
		/// helper finds one, otherwise the raw id.
		/// </summary>
		public readonly IntProperty TroopType = new IntProperty();
		public readonly StringProperty BonusTitle = new StringProperty();
		public readonly StringProperty BonusValue = new StringProperty();

		/// <summary>
		/// Each as cast yields null for the other type, and each overload returns at once on null,
		/// so at most one overload changes anything; null or any other implementation leaves every
		/// property as it was.
		/// </summary>
		public virtual void Set(ITemporarySkinEffectData value)
		{
			Set(value as RegularEffectData);
			Set(value as PeriodicTroopsData);
		}

        public void Set(RegularEffectData value)
        {
            if (value == null) return;

            // The key is built from the enum member's name, for example
            // controls-EffectType-UserAttackPowerBonus; the title is computed before the switch
            // and blanked again in the default case.
            var title = Localizer.Instance.Localize(string.Format("controls-EffectType-{0}", value.EffectId));
            // Stays empty whenever Power is null, so a known effect can show a title with no
            // value.
            var valueText = string.Empty;

            // Written before the switch so that the default case can overwrite it with 0.
            BonusTypeId.Set((int) value.EffectId);

            switch (value.EffectId)
            {
                // Plain-number effects print Power with the invariant culture, so a power of 2.5
                // shows as 2.5 whatever the device culture is.
                case EffectTypeId.UserFullProtection:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.UserProtectionIntelligence:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.UserAutoMoveTroopsBunker:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.SectorDefensePowerBonus:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.LocationFullProtection:
					valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
					break;
				// Percentage effects wrap Power as +{0}%, so Power 15 gives +15%; this
				// string.Format uses the current culture, so a fractional power can show a
				// different decimal separator than the plain-number cases.
				case EffectTypeId.UserAttackPowerBonus:
					valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
					break;
				case EffectTypeId.UserDefensePowerBonus:
					valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
					break;
				case EffectTypeId.UserBonusBattleExperience:
					valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
					break;
                case EffectTypeId.UserAttackAndDefensePowerBonus:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
				case EffectTypeId.UserFakeArmy:
					valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
					break;
                case EffectTypeId.DragonResearchAcceleration:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonConstructionAcceleration:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonInfantryTrainingBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonArmoredTrainingBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonArtilleryTrainingBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonAirTrainingBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonSectorDefenceBonus:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonBiochipConversionSpeed:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonMoneyProduction:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonTitaniteProduction:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonUraniumProduction:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonAbilitiesResearchAcceleration:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonPoints:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.DragonHitRefreshTime:
                    // Reductions use a minus sign instead, so Power 10 gives -10%;
                    // MoneyConsumptionReduce below does the same.
                    valueText = value.Power != null ? string.Format("-{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonTroopsSpeedBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonOffencePowerBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.DragonDefensePowerBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.TemporarySectorSkin:
                    valueText = value.Power != null ? value.Power.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    break;
                case EffectTypeId.AllResourcesProductionAcceleration:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.AllTroopsTrainingSpeed:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.CaravanSpeedBonus:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.ItemsPowderingAcceleration:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.ItemsDustBonus:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.UraniumMiningBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.TitaniteMiningBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.MoneyMiningBoost:
                    valueText = value.Power != null ? string.Format("+{0}%", value.Power.Value) : string.Empty;
                    break;
                case EffectTypeId.MoneyConsumptionReduce:
                    valueText = value.Power != null ? string.Format("-{0}%", value.Power.Value) : string.Empty;
                    break;
                // An effect id with no case blanks the row: type id 0, an empty title and, because
                // valueText was never assigned, an empty value.
                default:
                    BonusTypeId.Set(0);
                    title = string.Empty;
                    break;
            }

            // Both are set after the switch, so every path, the default included, replaces the
            // previous title and value.
            BonusTitle.Set(title);
            BonusValue.Set(valueText);
		}

        public void Set(PeriodicTroopsData value)
        {
			if (value == null) return;

			// The two helpers are tried in order and the first non-null result wins; if both
			// return null, the id is kept as given.
			var troop = TroopsHelper.GetRegularTroopIfCurrentRed((TroopsTypeId)value.TroopTypeId) ??
						TroopsHelper.GetRegularTroopIfCurrentMutant((TroopsTypeId)value.TroopTypeId);

			if (troop != null)
			{
				TroopType.Set((int)troop.Value);
			}
			else
			{
				TroopType.Set(value.TroopTypeId);
			}

			// With the default format the bare quantity is shown, so Quantity 500 gives 500.
			var format = "{0}";

			// Only Give has a case; for any other action type BonusTitle is left untouched, so it
			// keeps the text from an earlier Set, and the value uses the bare format.
			switch (value.ActionType)
            {
                case EffectPeriodicActionTroops.TroopsActionTypeId.Give:
					BonusTitle.Set(Localizer.Instance.Localize("controls-blackMarketTempSkinItem-periodicTroopsBonusName"));
					format = Localizer.Instance.Localize("controls-blackMarketTempSkinItem-periodicTroopsBonusFormat");
                    break;
            }

            // Quantity is formatted after the switch so that the localized format chosen in the
            // Give branch, if any, applies.
            BonusValue.SetFormat(format, value.Quantity);
        }
    }
}
