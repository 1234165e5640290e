/*
 * Builds the social mail list by casting the drop-down index straight to
 * MailHelper.SocialReportsTypes, so the filter order must follow that enum, and formats times with
 * the localized time color.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Nords.Forms.Mail
{
    public class NordsSocialMailContext : SocialMailContext
    {
        protected override void SetReports(UserReadGuard user)
        {
            var reports = MailHelper.GetSocialReports(user,
                (MailHelper.SocialReportsTypes) DropDown.Index, Localizer.Instance.Localize("controls-textColorCode-timeColor"));

            Reports.Set(reports);
        }
    }
}
