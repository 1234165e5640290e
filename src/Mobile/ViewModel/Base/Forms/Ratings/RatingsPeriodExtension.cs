/*
 * Fixes the order in which rating periods appear in the drop-down. OrderedPeriods and
 * OrderedPeriodStrings are parallel arrays, so the label key at each index belongs to the period
 * at the same index.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Ratings;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public static class RatingsPeriodExtension
    {
        public static readonly RatingPeriod[] OrderedPeriods = {
                RatingPeriod.ThisWeek,
                RatingPeriod.LastWeek,
                RatingPeriod.AllTime,
            };

        public static readonly string[] OrderedPeriodStrings = {
                "controls-ratings-thisWeekPeriod",
                "controls-ratings-lastWeekPeriod",
                "controls-ratings-allTimePeriod"
            };

        /// <summary>
        /// A linear search returns the array position, e.g. AllTime gives 2; a period that is not
        /// in OrderedPeriods throws InvalidOperationException.
        /// </summary>
        public static int ToDropDownIndex(this RatingPeriod period)
        {
            for (int i = 0; i < OrderedPeriods.Length; i++)
            {
                if (OrderedPeriods[i] == period)
                {
                    return i;
                }
            }

            throw new InvalidOperationException("Wrong order of periods");
        }
    }
}
