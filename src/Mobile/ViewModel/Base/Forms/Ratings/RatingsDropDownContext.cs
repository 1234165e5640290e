/*
 * Drop-down of rating periods whose item keys and selected index come from RatingsPeriodExtension,
 * so each index maps to one RatingPeriod. The generic Set and SetIndex overrides throw
 * NotSupportedException. That leaves the period-based Set and SetPeriod, which call the base
 * versions, as the only way to fill or select items.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class RatingsDropDownContext : DropDownContext
    {

        /// <summary>
        /// Reads OrderedPeriods at Index, so index 1 gives LastWeek; the setter writes the Index
        /// property with the period's drop-down position.
        /// </summary>
        public RatingPeriod SelectedPeriod
        {
            get { return RatingsPeriodExtension.OrderedPeriods[Index]; }
            set { Index = value.ToDropDownIndex(); }
        }

        /// <summary>
        /// Use Set(Period period = DEFAULT)
        /// </summary>
        /// <param name="dropDownItems"></param>
        /// <param name="index"></param>
        /// <param name="useLocalization"></param>
        public override void Set(SmartIEnumerable<string> dropDownItems, int index = 0, bool useLocalization = true, bool useIndexAsDefault = true)
        {
            throw new System.NotSupportedException("Use overload");
        }

        /// <summary>
        /// Use Set(Period selected = DEFAULT)
        /// </summary>
        /// <param name="index"></param>
        public override void SetIndex(int index)
        {
            throw new System.NotSupportedException("Use SetPeriod");
        }

        /// <summary>
        /// Loads the period label keys, localized by default, and selects ThisWeek unless another
        /// period is passed.
        /// </summary>
        public void Set(RatingPeriod selected = RatingPeriod.ThisWeek, bool useLocalization = true)
        {
            base.Set(RatingsPeriodExtension.OrderedPeriodStrings, selected.ToDropDownIndex(), useLocalization);
        }

        public void SetPeriod(RatingPeriod period)
        {
            base.SetIndex(period.ToDropDownIndex());
        }
    }
}
