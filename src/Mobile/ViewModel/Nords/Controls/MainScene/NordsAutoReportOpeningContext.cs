/*
 * Decides whether an incoming battle report is handled here by opening the animated battle for
 * certain enemy ids.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Nords.Controls.MainScene
{
    public class NordsAutoReportOpeningContext : AutoReportOpeningContext
    {
        private const int MaxLocationIdForABTest = 5;

        protected override bool TryShowBattle(UserReadGuard user, Message report)
        {
            var br = report.Body.BattleResult;
            // The enemy is whichever side is not the current user, so when the user attacked, the
            // defender id is used.
            var enemyUserId = br.AttackerUserId != user.Id ? br.AttackerUserId : br.DefenderUserId;

            // In this A/B group, any enemy id above 5 or below 0 returns true at once. The report
            // then counts as handled without a battle being opened.
            if (AppModel.AbTest.IsUserInGroup(AbTestGroupId.ShowAnimatedBattleAlways))
            {
                if (enemyUserId > MaxLocationIdForABTest || enemyUserId < 0)
                {
                    return true;
                }
            }

            if ((enemyUserId == 2 || enemyUserId == 3)
                && BattleResultHelper.BattleCanBeShown(br))
            {
                // The battle opens with a callback that marks the report as read inside a user
                // edit session.
                AppViewModel<MainSceneManager>.Impl.OpenBattle(report.Header.Id, () => { using (var u = AppModel.EditUser()) { u.Messages.MarkMessageAsRead(report.Header.Id); } });
                return true;
            }
            return false;
        }
    }
}
