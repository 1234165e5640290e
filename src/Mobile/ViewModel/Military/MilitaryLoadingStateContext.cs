/*
 * Loading screen state that handles the main scene step itself and passes every other progress
 * event to the base class.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.ViewModel.Base.Controls.Loading;

namespace Assets.Mobile.ViewModel.Military
{
    public class MilitaryLoadingStateContext : LoadingStateContext
    {
        protected override void HandleStatus(GlobalEventGameLoadingProgress e)
        {
            // Every status except main scene loading goes to the base handling and returns.
            if (e != GlobalEventGameLoadingProgress.MainSceneLoading)
            {
                base.HandleStatus(e);

                return;
            }

            var currState = Localizer.Instance.Localize("globalApp-gameLoadingStatus-loading");
            var startProgressValue = 0f;
            var endProgressValue = 0f;

            if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
            {
                // Main scene loading moves the bar from 0.95 toward 0.98 with its own localized
                // status text.
                currState = Localizer.Instance.Localize("globalApp-gameLoadingStatus-mainSceneLoading");
                startProgressValue = 0.95f;
                endProgressValue = 0.98f;
            }
            else if (e == GlobalEventGameLoadingProgress.SectorSceneLoading)
            {
                startProgressValue = 0.98f;
                endProgressValue = 1f;
            }

            ProgressStatus.Set(currState);
            ProgressValue.Set(startProgressValue);
            EndValue.Set(endProgressValue);
            // The progress text shows the user info string from the app settings.
            ProgressText.Set(AppModel.Settings.ToUserInfoString());
        }
    }
}
