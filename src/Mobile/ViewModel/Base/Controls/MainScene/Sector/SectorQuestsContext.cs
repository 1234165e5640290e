/*
 * Drives three quest buttons on the sector: alliance, VIP and daily. Refresh runs when quest
 * states or the user's level change. It computes a lock flag for each button, then routes every
 * daily quest state to its button and collects, per button, the earliest deadline among
 * in-progress quests. That deadline is handed to each button through SetNextRefreshTime.
 * RefreshOnNormalized runs each tick and turns the stored deadline into countdown text. Clicking a
 * button opens the daily quests form for its kind, or shows a message when no daily quest data
 * exists.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using IClick = Assets.Core.Views.Base.Common.Bindings.Commands.IClick;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorQuestsContext:RefreshableContext
    {
        /// <summary>
        /// State of one quest button, bound to a single DailyQuestKind that is passed on to the
        /// form when clicked.
        /// </summary>
        public class SectorQuestContext:SimpleContext,IClick
        {
            /// <summary>
            /// Earliest in-progress deadline from the last Refresh; when that is null, GetTime
            /// fills it with the next daily quests time.
            /// </summary>
            private DateTime? _nextRefreshTime;
            public readonly BoolProperty IsLocked = new BoolProperty();
            public readonly BoolProperty IsInProgress = new BoolProperty();
            public readonly BoolProperty IsQuestAvailable = new BoolProperty();
            public readonly BoolProperty IsCompletedAvailable = new BoolProperty();
            public readonly StringProperty TimerText = new StringProperty();
            public readonly DoubleProperty LeftTime = new DoubleProperty();
            private readonly DailyQuestKind _type;

            public SectorQuestContext( DailyQuestKind type )
            {
                _type = type;
            }

            public void UpdateTime( UserReadGuard user )
            {
                // A locked button keeps its previous text and LeftTime.
                if (!IsLocked.Value)
                    TimerText.Set(GetTime(user));
            }

            public void SetNextRefreshTime( DateTime? nextRefreshTime )
            {
                // IsInProgress reflects only the deadline from Refresh; a fallback time filled in
                // later by GetTime does not change it.
                IsInProgress.Set(nextRefreshTime != null);
                _nextRefreshTime = nextRefreshTime;
            }

            private string GetTime(UserReadGuard user)
            {
                // The fallback is cached, so it stays until the next SetNextRefreshTime replaces
                // it.
                if (_nextRefreshTime == null)
                    _nextRefreshTime = user.Quests.GetNextDailyQuestsTime();

                if (_nextRefreshTime == null)
                    return string.Empty;

                // For example, a deadline of 12:00:00 with a normalized time of 11:58:30 gives 90
                // seconds. LeftTime is set even when negative, but the text becomes empty once the
                // deadline has passed.
                var time = _nextRefreshTime.Value - user.Normalization.Time;
                LeftTime.Set( time.TotalSeconds );
                return time.TotalSeconds < 0 ? string.Empty : time.GetDateTimeString(DateFormatModes.Short);
            }

            public void Click()
            {
                using (var user = AppModel.ReadUser())
                {
                    // Without daily quest data a low-level message is shown. The read guard is
                    // released by the using block before the form opens.
                    if (user.Quests.DailyQuestData == null)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-lowUserLevel"));
                        return;
                    }
                }
                AppViewModel.Forms.Open( FormType.DailyQuestsForm,
                    new Mobile.ViewModel.Base.Forms.DailyQuests.DailyQuestsContext.State { Type = _type } );
            }
        }

        public readonly SectorQuestContext Alliance = new SectorQuestContext(DailyQuestKind.Alliance);
        public readonly SectorQuestContext Vip = new SectorQuestContext(DailyQuestKind.Vip);
        public readonly SectorQuestContext Daily = new SectorQuestContext(DailyQuestKind.Daily);
        
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Experience.OnLevelChanged);

            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            Alliance.UpdateTime(user);
            Vip.UpdateTime(user);
            Daily.UpdateTime(user);
        }

        protected override void Refresh( UserReadGuard user )
        {
            // Alliance quests also need an alliance and VIP quests an active VIP state; all three
            // need daily quest data.
            var alliancelocked = !user.Alliance.HasAlliance || user.Quests.DailyQuestData == null;
            var viplocked = user.Vip.ActiveState == null || user.Quests.DailyQuestData == null;
            var dailyQuestLocked = user.Quests.DailyQuestData == null;
            
            Alliance.IsLocked.Set( alliancelocked );
            Vip.IsLocked.Set( viplocked );
            Daily.IsLocked.Set( dailyQuestLocked );

            // When every button is locked, the flags and deadlines from the previous refresh are
            // left as they were.
            if (alliancelocked && viplocked && dailyQuestLocked)
                return;

            // Flags are reset before the loop so that only the states seen in this pass can set
            // them again.
            Alliance.IsCompletedAvailable.Set( false );
            Vip.IsCompletedAvailable.Set( false );
            Daily.IsCompletedAvailable.Set( false );
            
            Alliance.IsQuestAvailable.Set(false);
            Vip.IsQuestAvailable.Set(false);
            Daily.IsQuestAvailable.Set(false);

            DateTime? allianceRefreshTime = null, vipRefreshTime = null, dailyRefreshTime = null;

            foreach (var state in user.Quests.GetDailyQuests())
            {
                // The alliance check comes first, then VIP; any other state counts as a plain
                // daily quest.
                if (user.Quests.IsDailyAllianceState(state))
                    UpdateQuestContext( Alliance, alliancelocked, state, ref allianceRefreshTime);
                else if (user.Quests.IsDailyVipState(state))
                    UpdateQuestContext( Vip, viplocked, state, ref vipRefreshTime);
                else
                    UpdateQuestContext( Daily, dailyQuestLocked, state, ref dailyRefreshTime );
            }

            Alliance.SetNextRefreshTime( allianceRefreshTime );
            Vip.SetNextRefreshTime( vipRefreshTime );
            Daily.SetNextRefreshTime( dailyRefreshTime );
        }
        
        /// <summary>
        /// Marks the button as having a quest and folds this state's deadline into the running
        /// minimum passed by ref. A Completed state also enables the completed marker; other states
        /// only mark availability.
        /// </summary>
        private static void UpdateQuestContext(SectorQuestContext context, bool isLocked, QuestState state, ref DateTime? time)
        {
            if ( isLocked)
                return;
            
            context.IsQuestAvailable.Set( true );

            if (state.StateId == QuestStateId.InProgress)
                time = GetMinTime(state, time);
            else if (state.StateId == QuestStateId.Completed)
            {
                context.IsCompletedAvailable.Set(true);
            }
        }

        /// <summary>
        /// Returns the earlier of the state's deadline and the current minimum. For example, a
        /// minimum of 10:00 and a deadline of 09:30 gives 09:30, a null minimum gives the deadline,
        /// and a null deadline leaves the minimum unchanged.
        /// </summary>
        private static DateTime? GetMinTime(QuestState state, DateTime? time)
        {
            if(state.TimeDeadline != null)
                if (time == null || (time != null && state.TimeDeadline.Value < time.Value))
                    return state.TimeDeadline.Value;
            
            return time;
        }

    }
}
