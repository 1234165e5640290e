/*
 * Sorts trophy parameters by weight, heaviest first: the comparer compares y to x, so sorting
 * gives descending order.
 */
using System.Collections.Generic;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    public static class AggressivePackHelper
    {
        public class TrophyWeightsComparer : IComparer<Parameters>
        {
            public int Compare(Parameters x, Parameters y)
            {
                return y.Weight.CompareTo(x.Weight);
            }
        }
    }
}
