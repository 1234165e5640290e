/*
 * Battle result view model that, on a navigation click, stores the new message id in the current
 * state and reloads the parameters under a user read.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.MailForm
{
	using Assets.Core.Model;
	using Assets.Core.Model.Gameplay;
    using Assets.Mobile.ViewModel.Base.Forms.MailForm;

    public class MilitaryBattleResultContext : BattleResultContext
    {
        protected override void OnNavigationButtonClick(long messageId)
        {
            CurrentState.MessageId = messageId;

            using (var user = AppModel.ReadUser())
            {
                SetParameters(user);
            }
        }
    }
}
