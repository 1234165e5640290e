/*
 * Fills the text shown for a technology's bonus at its current level and at its next level. Set
 * reads the level info for the object's Level and NextLevel, then each technology type picks which
 * value to show and a format string. SetBonuses writes those values to CurrentBonus and NextBonus.
 * Troop technologies take the default branch, which writes attack and defence texts and TroopKind
 * straight to their own properties. When the current level has no info, Set returns at once and
 * leaves every property as it was.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.TechInfo
{
    public class TechnologyBonusesContext : SimpleContext
    {
        /// <summary>
        /// True when the current level has an attack or a defence troop bonus, even if it has only
        /// one of the two.
        /// </summary>
        public readonly BoolProperty IsTroopTechnology = new BoolProperty();
        public readonly BoolProperty ShowNextBonus = new BoolProperty();
        public readonly IntProperty TroopKind = new IntProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();
        public readonly StringProperty NextBonus = new StringProperty();
        public readonly StringProperty CurrentOffBonus = new StringProperty();
        public readonly StringProperty NextOffBonus = new StringProperty();
        public readonly StringProperty CurrentDefBonus = new StringProperty();
        public readonly StringProperty NextDefBonus = new StringProperty();

        /// <summary>
        /// Localization key for the per-hour production text.
        /// </summary>
        private const string PerHour = "forms-userInfo-perHour";

        public void Set(SceneObject so)
        {
            TechnologyLevelInfo current = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
            if (current == null)
            {
                return;
            }
            // May be null at the top level; every branch checks next for null before reading it.
            TechnologyLevelInfo next = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);
            object currentBonus = null;
            object nextBonus = null;
            string format = null;
            IsTroopTechnology.Set(current.TroopsAttackBonus != null || current.TroopsDefBonus != null);
            // Written before the switch because the branches read it back to decide whether to
            // compute a next-level value.
            ShowNextBonus.Set(so.MaxLevel > so.Level);
            switch (so.TypeId)
            {
                case (int)TechnologyTypeId.CreditsProduction:
                case (int)TechnologyTypeId.UraniumProduction:
                case (int)TechnologyTypeId.TitaniumProduction:
                {
                    Resources resource = current.ResourceProductionBonusPerHour;
                    // A missing production bonus leaves currentBonus null, so SetBonuses leaves
                    // CurrentBonus untouched; the localized text is final, so format stays null
                    // and it is written through ToString.
                    currentBonus = resource == null ? null : Localizer.Instance.Localize(PerHour, resource.GetAny());
                    if (ShowNextBonus && next != null)
                    {
                        resource = next.ResourceProductionBonusPerHour;
                        nextBonus = resource == null ? null : Localizer.Instance.Localize(PerHour, resource.GetAny());
                    }
                    break;
                }
                case (int)TechnologyTypeId.DailyQuestsResources:
                    // The stored value is a fraction shown as a percentage, e.g. 0.15 becomes 15
                    // and is shown as "15%".
                    currentBonus = current.DailyQuestsResourceBonuses * 100d;
                    nextBonus = !ShowNextBonus || next == null ? null : (object) (next.DailyQuestsResourceBonuses * 100d);
                    format = "{0}%";
                    break;
                case (int)TechnologyTypeId.DailyQuestsGemDropRate:
                    currentBonus = current.DailyQuestsGemDropRate * 100d;
                    nextBonus = !ShowNextBonus || next == null ? null : (object) (next.DailyQuestsGemDropRate * 100d);
                    format = "{0}%";
                    break;
                case (int)TechnologyTypeId.HeroItemsBreakingTimeInfantry:
                case (int)TechnologyTypeId.HeroItemsBreakingTimeArmored:
                case (int)TechnologyTypeId.HeroItemsBreakingTimeArtillery:
                case (int)TechnologyTypeId.HeroItemsBreakingTimeAir:
                {
                    // Takes the first non-zero entry in the dictionary's enumeration order,
                    // whatever its key is.
                    var currentKvp = current.InventoryPowderSpeedBonus?.FirstOrDefault(kv => Math.Abs(kv.Value) > 0.0);
                    if (currentKvp != null && Math.Abs(currentKvp.Value.Value) > 0.0)
                    {
                        currentBonus = currentKvp.Value.Value;
                    }
                    if (ShowNextBonus && next != null)
                    {
                        // As for the current level, a missing dictionary leaves nextKvp null;
                        // nextKvp is a default pair when nothing matches, and its zero
                        // value is then skipped.
                        var nextKvp = next.InventoryPowderSpeedBonus?.FirstOrDefault(kv => Math.Abs(kv.Value) > 0.0);
                        if (nextKvp != null && Math.Abs(nextKvp.Value.Value) > 0.0)
                        {
                            nextBonus = nextKvp.Value.Value;
                        }
                    }
                    // The leading minus sign presents the bonus as a reduction, e.g. 10 is shown
                    // as "- 10%".
                    format = "- {0}%";
                    break;
                }
                case (int)TechnologyTypeId.HeroItemsDustBonusInfantry:
                case (int)TechnologyTypeId.HeroItemsDustBonusArmored:
                case (int)TechnologyTypeId.HeroItemsDustBonusArtillery:
                case (int)TechnologyTypeId.HeroItemsDustBonusAir:
                {
                    var currentKvp = current.InventoryDustBonus?.FirstOrDefault(kv => Math.Abs(kv.Value) > 0.0);
                    if (currentKvp != null && Math.Abs(currentKvp.Value.Value) > 0.0)
                    {
                        currentBonus = currentKvp.Value.Value;
                    }
                    if (ShowNextBonus && next != null)
                    {
                        var nextKvp = next.InventoryDustBonus?.FirstOrDefault(kv => Math.Abs(kv.Value) > 0.0);
                        if (nextKvp != null && Math.Abs(nextKvp.Value.Value) > 0.0)
                        {
                            nextBonus = nextKvp.Value.Value;
                        }
                    }
                    format = "{0}%";
                    break;
                }
                default:
                {
                    format = "{0}%";
                    // A troop technology fills its attack and defence texts only when both
                    // dictionaries exist, and from their first pairs only; currentBonus stays
                    // null, so CurrentBonus and NextBonus are not written.
                    if (current.TroopsAttackBonus != null && current.TroopsDefBonus != null)
                    {
                        var attackKvp = current.TroopsAttackBonus.FirstOrDefault();
                        var defKvp = current.TroopsDefBonus.FirstOrDefault();
                        // TroopKind comes from the attack pair's key, and is -1 when that key
                        // matches no known object type.
                        SceneObjectType troopsType = StaticData.GetObjectType(attackKvp.Key);
                        TroopKind.Set(troopsType == null ? -1 : (int)troopsType.TroopsInfo.KindId);
                        CurrentOffBonus.SetFormat(format, attackKvp.Value);
                        CurrentDefBonus.SetFormat(format, defKvp.Value);
                    }
                    // Unlike the other branches, this one does not check ShowNextBonus before
                    // filling the next-level texts.
                    if (next != null && next.TroopsAttackBonus != null && next.TroopsDefBonus != null)
                    {
                        NextOffBonus.SetFormat(format, next.TroopsAttackBonus.FirstOrDefault().Value);
                        NextDefBonus.SetFormat(format, next.TroopsDefBonus.FirstOrDefault().Value);
                    }
                    break;
                }
                case (int)TechnologyTypeId.TradeGate:
                {
                    int? value = current.CaravanCapacityPercent;
                    // The shown value is the global caravan capacity plus the level's value, e.g.
                    // 1000 plus 20 shows as "1020"; format is null here, so the number is written
                    // without a percent sign.
                    currentBonus = !value.HasValue ? null : (object)(StaticData.Current.CaravanCapacity + value.Value);
                    if (ShowNextBonus && next != null)
                    {
                        value = next.CaravanCapacityPercent;
                        nextBonus = !value.HasValue ? null : (object) (StaticData.Current.CaravanCapacity + value.Value);
                    }
                    break;
                }
                case (int)TechnologyTypeId.ChamberOfCommerce:
                {
                    int? value = current.CaravanSpeed;
                    // Speed is shown as a percentage of the base speed, e.g. 25 becomes "125%".
                    currentBonus = !value.HasValue ? null : (object)(value.Value + 100);
                    if (ShowNextBonus && next != null)
                    {
                        value = next.CaravanSpeed;
                        nextBonus = !value.HasValue ? null : (object) (value.Value + 100);
                    }
                    format = "{0}%";
                    break;
                }
            }
            SetBonuses(currentBonus, nextBonus, format);
        }

        /// <summary>
        /// An empty or null format writes the value through ToString, otherwise through SetFormat;
        /// a null value skips its property, so earlier text stays in place.
        /// </summary>
        private void SetBonuses(object current, object next = null, string format = null)
        {
            var setter = string.IsNullOrEmpty(format)
                ? (Action<StringProperty, object>) ((p, o) => p.Set(o.ToString()))
                : ((p, o) => p.SetFormat(format, o));
            if (current != null)
            {
                setter(CurrentBonus, current);
            }
            if (next != null)
            {
                setter(NextBonus, next);
            }
        }
    }
}
