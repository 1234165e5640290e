/*
 * Treasure box button: the global events helper decides its visibility, its timer shows the
 * treasure or gift discount time, and a click opens the treasure box form.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
  using Assets.Core.Model.Gameplay;
  using Assets.Core.ViewModel;
  using Assets.Mobile.ViewModel.Base.Helpers;

  public class TreasureBoxButtonContext : MainUiButtonContext
  {
    protected override bool GetVisibility(UserReadGuard user)
    {
      return GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user);
    }

    protected override string GetTimerText(UserReadGuard user)
    {
      // The timer text is empty only when both events are absent. If either one exists, the
      // helper's time is formatted.
      if (user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null)
      {
        return string.Empty;
      }

      return GetTime(GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user));
    }

    public override void OnClick()
    {
      AppViewModel.Forms.Open(FormType.TreasureBoxForm);
    }
  }
}
