/*
 * Turns a SingleBuildingBonus into display strings and flags: a localized name, a formatted value,
 * an extra-bonus text, type flags, and resources with a type-specific postfix. Per-type formats
 * come from IBuildingBonusesHelper. A value format may contain $key$ markers, which LocalizeFormat
 * replaces with localized text before string.Format inserts the bonus values.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    using System;
    using System.Linq;
    using Core.Model.Common.Collections;
    using Core.Model.Common.Localization;
    using Core.Model.Gameplay.BuildingBonuses;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes;
    using Mobile.ViewModel.Base.Controls;
    using Helpers;

    public class SingleBuildingBonusContext : SimpleContext, ISettableContext<SingleBuildingBonus>
    {
        public readonly StringProperty       Name              = new StringProperty();
        public readonly StringProperty       Value             = new StringProperty();
        public readonly StringProperty       ExtraBonusText    = new StringProperty();

        public readonly IntProperty          BonusTypeId       = new IntProperty();
        public readonly BoolProperty         IsExtraBonus      = new BoolProperty();
        public readonly BoolProperty         HasBonus          = new BoolProperty();
        public readonly BoolProperty         IsEmpty           = new BoolProperty();
        public readonly BoolProperty         IsLongBonusType   = new BoolProperty();
        public readonly BoolProperty         IsScrewType       = new BoolProperty();

        public readonly ResourcesContext     Resources         = new ResourcesContext();
        

        public void Set(SingleBuildingBonus bonus)
        {
            // A null bonus is replaced by a default-constructed one, so every property is still
            // overwritten and the view is reset rather than left stale.
            if (bonus == null)
            {
                bonus = new SingleBuildingBonus();
            }
            this.Name.Set(BuildingInfoHelper.GetBuildingBonusName(bonus.BonusType));
            this.Value.Set(GetBonusValue(bonus));
            this.ExtraBonusText.Set(GetExtraBonusText(bonus));
            this.HasBonus.Set(bonus.HasBonus);
            this.IsExtraBonus.Set(bonus.IsExtraBonus);
            this.IsEmpty.Set(bonus.IsEmpty);
            this.IsLongBonusType.Set(bonus.IsTypeWithLongName);
            this.BonusTypeId.Set((int)bonus.BonusType);
            this.IsScrewType.Set(bonus.IsScrewsStorageType);
            
            var bonusNamePostfix = Core.Model.AppModel<IBuildingBonusesHelper>.Impl.GetBonusPostValue((int)bonus.BonusType);
            this.Resources.Set(bonus.Resources, bonusNamePostfix);
        }

        /// <summary>
        /// Returns an empty string when there are no values. Returns the first value when the type
        /// has no format or the format localizes to empty. Otherwise returns the values formatted
        /// into the localized format. If string.Format throws, for example when the format uses {2}
        /// but only two values exist, the bare template is returned.
        /// </summary>
        private static string GetBonusValue(SingleBuildingBonus bonus)
        {
            if (bonus.Values.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var formatValue = Core.Model.AppModel<IBuildingBonusesHelper>.Impl.GetBonusValueFormat((int)bonus.BonusType);
            if (string.IsNullOrEmpty(formatValue))
            {
                return bonus.Values.FirstOrDefault();
            }

            var localizedFormat = LocalizeFormat(formatValue);
            if (string.IsNullOrEmpty(localizedFormat))
            {
                return bonus.Values.First();
            }

            string result;
            try
            {
                // Each value is boxed into an object array so string.Format receives them as
                // separate positional arguments.
                result = string.Format(localizedFormat, bonus.Values.Select(b => (object) (b)).ToArray());
            }
            catch (Exception)
            {
                return localizedFormat;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when there are no values or the type has no extra-bonus format.
        /// Otherwise the format key is localized with the values as arguments. If that throws, it
        /// falls back to localizing the key with no arguments.
        /// </summary>
        private static string GetExtraBonusText(SingleBuildingBonus bonus)
        {
            if (bonus.Values.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var format = Core.Model.AppModel<IBuildingBonusesHelper>.Impl.GetExtraBonusText((int)bonus.BonusType);
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }

            string result;
            try
            {
                result = Localizer.Instance.Localize(format, bonus.Values.Select(b => (object)(b)).ToArray());
            }
            catch (Exception)
            {
                return Localizer.Instance.Localize(format);
            }
            return result;
        }

        /// <summary>
        /// Copies text outside $ markers, replaces each $key$ with Localizer's text for key, and
        /// turns each $$ into one literal $. For example, "+{0} $gold$" becomes "+{0} " followed by
        /// the localization of "gold". If a $ has no closing $, the loop stops and everything from
        /// that $ onward is dropped: "ab$c" yields "ab".
        /// </summary>
        private static string LocalizeFormat(string input)
        {
            var result = string.Empty;
            var startIndex = 0;
            while(true)
            {
                var findIndex = input.IndexOf('$', startIndex);
                if (findIndex < 0)
                {
                    result += input.Substring(startIndex);
                    break;
                }

                // When the $ sits exactly at startIndex, nothing is copied and startIndex already
                // equals findIndex.
                if (findIndex > startIndex)
                {
                    result += input.Substring(startIndex, findIndex - startIndex);
                    startIndex = findIndex;
                }

                var findEndIndex = input.IndexOf('$', startIndex + 1);
                if (findEndIndex < 0)
                {
                    break;
                }
                if (findEndIndex == findIndex + 1)
                {
                    result += '$';
                }
                else
                {
                    var key = input.Substring(findIndex + 1, findEndIndex - findIndex - 1);
                    result += Localizer.Instance.Localize(key);
                }
                // Scanning resumes after the closing $, so that marker never opens a new key.
                startIndex = findEndIndex + 1;
            }

            return result;
        }
    }
}
