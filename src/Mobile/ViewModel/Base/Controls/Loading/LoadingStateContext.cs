/*
 * Turns each game loading stage into a localized status text and a pair of progress bar values, a
 * start and an end point on a 0 to 1 scale. Init sets the initial status. HandleStatus is driven
 * by the base class subscription and overwrites all four bound properties on every event. Stages
 * run from the credentials check at 0.1 up to main scene loading, which spans 0.95 to 1.0.
 */
using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.Loading
{
    public class LoadingStateContext : BaseLoadingContext
    {
        public readonly StringProperty ProgressStatus = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty EndValue = new FloatProperty();
        public readonly StringProperty ProgressText = new StringProperty();

        public override void Init()
        {
            ProgressStatus.Set(Localizer.Instance.Localize("globalApp-gameLoadingStatus-initialize"));
        }

        protected override void HandleStatus(Core.Model.Common.GlobalEventGameLoadingProgress e)
        {
            // These defaults apply to any stage not matched below: a generic loading text, with
            // both values at 0.
            var status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-loading");
            var progress = 0f;
            var progressEnd = 0f;

            if (e == GlobalEventGameLoadingProgress.CheckCredentials)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-checkCredentials");
                progress = 0.1f;
                progressEnd = 0.1f;
            }
            else if (e == GlobalEventGameLoadingProgress.Authenticating)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-authentication");
                progress = 0.1f;
                progressEnd = 0.2f;
            }
            else if (e == GlobalEventGameLoadingProgress.Authenticated)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-authenticationOk");
                progress = 0.2f;
                progressEnd = 0.2f;
            }
            else if (e == GlobalEventGameLoadingProgress.BundlesLoading)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-bundlesLoading");
                progress = 0.2f;
                // The end point scales bundle download progress into the 0.2 to 0.6 band. For
                // example, a Bundles.Progress of 0.5 gives 0.2 + 0.4 * 0.5 = 0.4.
                progressEnd = 0.2f + 0.4f * AppViewModel.AppView.Bundles.Progress;
            }
            else if (e == GlobalEventGameLoadingProgress.SingIn)
            {
                // Sign-in and redirection share the same 0.6 to 0.85 band, so a switch between
                // them does not move the bar.
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-signIn");
                progress = 0.6f;
                progressEnd = 0.85f;
            }
            else if (e == GlobalEventGameLoadingProgress.Redirecting)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-redirection");
                progress = 0.6f;
                progressEnd = 0.85f;
            }
            else if (e == GlobalEventGameLoadingProgress.ModelStarting)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-dataLoading");
                progress = 0.85f;
                progressEnd = 0.9f;
            }
            else if (e == GlobalEventGameLoadingProgress.ModelStarted)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-singInOk");
                progress = 0.9f;
                progressEnd = 0.9f;
            }
            else if (e == GlobalEventGameLoadingProgress.DelayedBundlesLoading)
            {
                // Uses the same sign-in-ok text as ModelStarted; only the end point moves, by up
                // to 0.05 of bundle progress. For example, a progress of 0.4 gives 0.9 + 0.05 *
                // 0.4 = 0.92.
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-singInOk");
                progress = 0.9f;
                progressEnd = 0.9f + 0.05f * AppViewModel.AppView.Bundles.Progress;
            }
            else if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
            {
                status = Localizer.Instance.Localize("globalApp-gameLoadingStatus-mainSceneLoading");
                progress = 0.95f;
                progressEnd = 1.0f;
            }

            ProgressStatus.Set(status);
            ProgressValue.Set(progress);
            EndValue.Set(progressEnd);
            // The user info text from settings is refreshed on every event, whatever the stage.
            ProgressText.Set(Settings.ToUserInfoString());
        }
    }
}
