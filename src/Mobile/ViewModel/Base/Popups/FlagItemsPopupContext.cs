using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Tooltip listing flags by category. It is opened with the dictionary itself (category to
    /// flag count), as a trophy item counts them.
    /// </summary>
    public class FlagItemsPopupContext : PopupContext<Dictionary<int, int>>
    {
        public readonly ContextList<FlagPointsWeightItemContext> Flags = new ContextList<FlagPointsWeightItemContext>();

        /// <summary>
        /// The highest category comes first, as in the captured flags lists.
        /// </summary>
        protected override void Set()
        {
            if (CurrentState == null)
            {
                Flags.Clear();
                return;
            }

            Flags.Set(CurrentState.OrderByDescending(p => p.Key).Select(p => new FlagPointsWeightItemContext.Params
            {
                FlagWeightCategoryId = p.Key,
                Value = p.Value
            }));
        }
    }
}
