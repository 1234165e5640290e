/*
 * Drives the info panel for the tournament that counts tower troops killed. It shows whether that
 * tournament runs, the free-revive percentage, and a countdown. Subscribe captures a reference to
 * the first such tournament's quest state, which Refresh resolves to set either the tournament
 * deadline or the expiry of revivable massacre losses. Each normalization tick re-formats the
 * countdown and raises OnTimerFinished when nothing is left to show. Once the tournament ends, it
 * resubscribes a single time and raises OnRefreshRequired. ReviveTroops buys back massacre losses
 * and blocks overlapping purchases.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class MassacreInfoControlContext : RefreshableContext
    {
        #region Fields

        /// <summary>
        /// Non-null only while the tournament runs; it takes priority over the revive expiry in the
        /// countdown.
        /// </summary>
        private DateTime? _tournamentDeadline;
        private DateTime? _maxExpireReviveDate;
        /// <summary>
        /// Toggled by the resurrection command's start and finish callbacks so repeated taps do not
        /// send a second purchase.
        /// </summary>
        private bool _commandInProgress;
        /// <summary>
        /// Never reset, so the resubscribe after the tournament ends happens at most once per
        /// instance.
        /// </summary>
        private bool _isResubscribed;
        private UserRef<QuestState> _questStateRef;

        #endregion


        #region Properties

        public readonly DoubleProperty FreeRevivePercent = new DoubleProperty();
        public readonly BoolProperty IsMassacreInProgress = new BoolProperty();
        public readonly BoolProperty IsVisibile = new BoolProperty();
        public readonly StringProperty Time = new StringProperty();

        #endregion


        #region Events

        public event Action OnRefreshRequired;
        /// <summary>
        /// Can be raised on every tick while the countdown is empty, and twice in one tick when the
        /// tournament has also ended with no losses left.
        /// </summary>
        public event Action OnTimerFinished;

        #endregion

        #region Methods

        protected override void Subscribe(UserReadGuard user)
        {
            var tournamentState = user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerTroopsKilled, true);
            if (tournamentState != null)
            {
                _questStateRef = new UserRef<QuestState>(user, tournamentState);
                Subscriber.Enable(user.Quests.QuestStateChanged, tournamentState);
            }

            Subscriber.Enable(user.Troops.OnLossesChanged);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var tournamentState = _questStateRef.IsNull ? null : _questStateRef.Get(user);

            var isTournamentInProgress = tournamentState != null && !user.Quests.IsCompletedByDeadline(tournamentState);
            _tournamentDeadline = isTournamentInProgress ? tournamentState.TimeDeadline : (DateTime?)null;
            _maxExpireReviveDate = user.Troops.GetReviveMaxExripationTime(user.Troops.MassacreTroopsLosses);

            IsMassacreInProgress.Set(isTournamentInProgress);
            FreeRevivePercent.Set(AppModel.Settings.Features.Hospital.MassacreLossesMainPercents);
            // The panel stays visible after the tournament while massacre losses remain to revive.
            IsVisibile.Set(isTournamentInProgress || !user.Troops.IsMassacreLoosesEmpty);

            Time.Set(GetTimeString(user));
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var timeStr = GetTimeString(user);
            Time.Set(timeStr);

            if (string.IsNullOrEmpty(timeStr) && OnTimerFinished != null)
            {
                OnTimerFinished();
            }

            if (_questStateRef.IsNull)
            {
                return;
            }

            var isTournamentInProgress = !user.Quests.IsCompletedByDeadline(_questStateRef.Get(user));
            if (!isTournamentInProgress && user.Troops.IsMassacreLoosesEmpty && OnTimerFinished != null)
            {
                OnTimerFinished();
            }

            // The first tick after the tournament ends rebuilds subscriptions and asks listeners
            // to refresh.
            if (!isTournamentInProgress && !_isResubscribed)
            {
                _isResubscribed = true;
                
                MarkAsDirtyAndResubscribe();
                if(OnRefreshRequired != null)
                    OnRefreshRequired();
            }
        }

        /// <summary>
        /// Example: deadline 10:00 and now 9:58 gives a two-minute countdown. Once the deadline
        /// passes, the revive expiry is used instead, and an empty string is returned when neither
        /// lies in the future.
        /// </summary>
        private string GetTimeString(UserReadGuard user)
        {
            TimeSpan? timerSpan = null;
            if (_tournamentDeadline.HasValue && _tournamentDeadline.Value > user.Normalization.Time)
            {
                timerSpan = _tournamentDeadline.Value - user.Normalization.Time;
            }
            else if (_maxExpireReviveDate.HasValue && _maxExpireReviveDate.Value > user.Normalization.Time)
            {
                timerSpan = _maxExpireReviveDate.Value - user.Normalization.Time;
            }

            return timerSpan.HasValue && timerSpan.Value.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(timerSpan.Value, DateFormatModes.Full) : string.Empty;
        }

        /// <summary>
        /// Closes forms, opens the map and flips its display mode.
        /// </summary>
        public void OpenEmittersMap()
        {
            AppViewModel.Forms.Close();
            AppViewModel<MainSceneManager>.Impl.OpenMap();
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.InvertMapMode();
        }

        /// <summary>
        /// Returns early if there are no massacre losses. The losses are copied into a new Troops
        /// inside the read scope, and the command runs after the scope closes.
        /// </summary>
        public void ReviveTroops()
        {
            if (_commandInProgress)
            {
                return;
            }

            var troops = new Troops();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Troops.MassacreTroopsLosses == null)
                {
                    return;
                }
                troops.AddTroops(user.Troops.MassacreTroopsLossesTroops);
            }

            var resurrectionCmd = new BuyTowerMassacreTournamentResurrectionCmd(troops);
            resurrectionCmd.IfStarting(cmd => _commandInProgress = true)
                .IfFinished(cmd => _commandInProgress = false)
                .Execute();

            // Forms close right away, without waiting for the purchase result.
            AppViewModel.Forms.Close();
        }

        #endregion
    }
}
