/*
 * News view model that picks the user-info tab opened from a news action and relabels building
 * buttons for one specific action case.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.News;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Nords.Forms.News
{
    public class NordsNewsContext : NewsContext
    {
        protected override void OpenUserProfileForm(int? argInt)
        {
            // An argument of 0 opens the Profile tab, and any other value, null included, opens
            // the Inventory tab.
            if (argInt == 0 && argInt != null)
            {
                AppViewModel.Forms.Open(FormType.CurrentUserInfoForm,
                    new UserInfoBaseContext.State {TabToOpen = UserInfoBaseContext.Tab.Profile});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.CurrentUserInfoForm,
                    new UserInfoBaseContext.State {TabToOpen = UserInfoBaseContext.Tab.Inventory});
            }
        }

        protected override void SetGotoButtonData_OpenBuilding(ClientAction action)
        {
            base.SetGotoButtonData_OpenBuilding(action);

            // When ArgInt is 138 and ArgInt2 is set and not 0, the button text set by the base
            // call is replaced with "open" and the battle-menu label, joined by a space.
            if (action.ArgInt == 138 &&
                action.ArgInt != null &&
                (action.ArgInt2 != 0 && action.ArgInt2 != null))
            {
                ButtonText.Set(string.Concat(Localizer.Instance.Localize("controls-actionPanel-training-open"), " ",
                    Localizer.Instance.Localize("forms-raradForm-battleMenu")));
            }
        }
    }
}
