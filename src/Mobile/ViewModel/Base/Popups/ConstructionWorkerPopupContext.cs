/*
 * Popup that counts down to a deadline and links to the aggressive pack form. Set stores
 * State.TimeDeadLine and shows the time left against the server's UTC clock in short format. Each
 * normalized refresh recomputes that text from the stored deadline, so it depends on Set having
 * run. OpenAggressivePack closes the popup, then opens the pack form with its back button shown.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class ConstructionWorkerPopupContext : PopupContextRefreshable<ConstructionWorkerPopupContext.State>
    {
        public readonly StringProperty Time = new StringProperty();
        private DateTime _timeDeadLine;

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var timeSpan = _timeDeadLine - AppModel.ServerTime.UtcNow;
            Time.Set(FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short));
        }

        protected override void Set()
        {
            base.Set();

            _timeDeadLine = CurrentState.TimeDeadLine;
            var timeSpan = _timeDeadLine - AppModel.ServerTime.UtcNow;
            Time.Set(FormatHelper.GetDateTimeString(timeSpan, DateFormatModes.Short));
        }

        public void OpenAggressivePack()
        {
            Close(false);
            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State { ShowBackButton = true });
        }

        public class State
        {
            public DateTime TimeDeadLine;
            public UserRef<QuestState> AggressivePackState;
        }
    }
}
