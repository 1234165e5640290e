/*
 * Military mail context that fills Reports from MailHelper.GetMilitaryReports for the current
 * MilitaryType. It passes the same localized time colour key that the battle result form uses.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Nords.Forms.Mail
{
    public class NordsMilitaryMailContext : MilitaryMailContext
    {
        protected override void SetReports(UserReadGuard user)
        {
            Reports.Set(user, MailHelper.GetMilitaryReports(user, MilitaryType, Localizer.Instance.Localize("controls-textColorCode-timeColor")));
        }
    }
}
