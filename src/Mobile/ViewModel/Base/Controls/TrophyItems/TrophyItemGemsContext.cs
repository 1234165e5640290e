/*
 * A regular trophy item type that adds no behaviour of its own.
 */
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    internal class TrophyItemGemsContext : TrophyItemRegularContext
    {
    }
}
