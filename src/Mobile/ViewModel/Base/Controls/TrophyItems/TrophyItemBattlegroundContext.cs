/*
 * A battle result trophy item whose only difference is background type 1 instead of 0.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    public class TrophyItemBattlegroundContext : TrophyItemBattleResultContext
    {
        protected override void SetBackgroundTypeId()
        {
            BackgroundTypeId.Set(1);
        }
    }
}
