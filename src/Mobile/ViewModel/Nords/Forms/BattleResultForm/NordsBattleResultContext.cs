/*
 * Battle result form context that sets the report item with a localized day format and marks it as
 * read. It defers the can-be-shown check to BattleResultHelper.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Nords.Forms.BattleResultForm
{
    public class NordsBattleResultContext : BattleResultContext
    {
        protected override void SetReportItem(UserReadGuard user, BaseReportContext.Parameters parameters)
        {
            // The day format is set on the parameters before they are passed on, so the report
            // item receives it.
            parameters.DayFormat = Localizer.Instance.Localize("controls-textColorCode-timeColor");
            ReportItemContext.Set(user, parameters);

            ReportItemContext.IsRead.Set(true);
        }

        protected override bool CheckIfBattleCanBeShown(BattleResult br)
        {
            return BattleResultHelper.BattleCanBeShown(br);
        }
    }
}
