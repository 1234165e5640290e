/*
 * Social reports tab with an edit-mode flag that is cleared when enabled, toggled on request and
 * pushed to every report row after the base loads the reports. Removing all reports asks for
 * confirmation and, on Yes, leaves edit mode before the base removal runs.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Military.Forms.MailForm
{
	using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

    public class MilitarySocialMailContext : SocialMailContext
    {
        public readonly BoolProperty MessagesEditMode = new BoolProperty();

        protected override void OnEnabled()
        {
            base.OnEnabled();
            MessagesEditMode.Set(false);
        }
        
        protected override void SetReports(UserReadGuard user)
        {
            // The base fills Reports first, so the rows exist before the edit mode is applied to
            // them.
            base.SetReports(user);
            UpdateDialogsItemList();
        }

        public override void UpdateEditMode()
        {
            // Toggles, then pushes the new value to the existing report rows.
            MessagesEditMode.Set(!MessagesEditMode.Value);
            UpdateDialogsItemList();
        }
        
        public override void RemoveAllReports()
        {
            // Any answer other than Yes leaves both the reports and the edit mode as they are.
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("forms-MailClient-AreYouSureAboutRemoveAll"),
                DialogResult.Yes | DialogResult.No,
                callback:
                    result =>
                    {
                        if (result != DialogResult.Yes)
                            return;

                        MessagesEditMode.Set(false);
                        base.RemoveAllReports();
                    },
                buttonColor: ButtonColor.Red);
        }
        
        private void UpdateDialogsItemList()
        {
            foreach (var report in Reports)
            {
                report.UpdateEditMode(MessagesEditMode.Value);
            }
        }
    }
}
