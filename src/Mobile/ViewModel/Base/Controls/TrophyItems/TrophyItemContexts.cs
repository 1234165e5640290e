/*
 * Trophy item contexts built on the regular context: one always uses a gold background, the other
 * shows its power increase as a percentage.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    public class TrophyItemSessionLoyaltyContext : TrophyItemRegularContext
    {
        public TrophyItemSessionLoyaltyContext()
        {
        }

        protected override void SetBackgroundTypeId()
        {
            BackgroundTypeId.Set((int) UserItemsBackgroundType.Gold);
        }

    }

    public class TrophyStepItemContext : TrophyItemRegularContext
    {
        public TrophyStepItemContext()
        {
        }

        protected override void SetIncreasePowerItem()
        {
            base.SetIncreasePowerItem();

            // Runs after the base setup; with a double value of 15, the text is 15%.
            Value.SetFormat("{0}%", Params.DoubleValue);
        }
    }

}
