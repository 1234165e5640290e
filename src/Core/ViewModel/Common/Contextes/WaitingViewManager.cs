/*
 * Drives a waiting indicator (Active) from two block states: one from the user edit command queue
 * or the global edit-state event, and one set directly through SetWaitingView. The state with the
 * larger underlying enum value decides: Blocked shows the indicator, while ClickersBlocked and
 * Unblocked hide it, and the change is made through the main-thread dispatcher. Clicker actions
 * that arrive while the queue is not unblocked are collected and run after hiding once the
 * combined state becomes Unblocked.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.GlobalEvents;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes.Core;
using JetBrains.Annotations;

namespace Assets.Core.ViewModel.Common.Contextes
{
    public class WaitingViewManager : SimpleContext
    {
        private UserEditState _queueState;
        private UserEditState _customState;
        private Action _clickerCallback;
        public readonly BoolProperty Active = new BoolProperty(false);

        public WaitingViewManager()
        {
            UserEditCmdQueue.StateChanged += OnUserEditCmdQueueStateChanged;
            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventUserEditStateChanged>("User edit mode change", UserEditModeChanged);
        }

        public void UserEditModeChanged(GlobalEventUserEditStateChanged evt)
        {
            OnUserEditCmdQueueStateChanged(evt.State);
        }

        public void DoClickerAction([NotNull] Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // Only the queue state is checked here, so an action runs at once even while a custom
            // state blocks.
            if (_queueState == UserEditState.Unblocked)
                action();
            else
                _clickerCallback += action;
        }

        public void SetWaitingView(UserEditState state)
        {
            OnCustomStateChanged(state);
        }

        /// <summary>
        /// Clears both states without calling OnStateChanged, so Active and any queued clicker
        /// actions stay as they are.
        /// </summary>
        public void Reset()
        {
            _queueState = UserEditState.Unblocked;
            _customState = UserEditState.Unblocked;
        }

        private void OnCustomStateChanged(UserEditState state)
        {
            _customState = state;
            OnStateChanged();
        }

        private void OnUserEditCmdQueueStateChanged(UserEditState state)
        {
            _queueState = state;
            OnStateChanged();
        }

        private void OnStateChanged()
        {
            // The larger underlying value wins, so neither source can clear a block that the other
            // still holds.
            var state = (UserEditState) Math.Max((int) _queueState, (int) _customState);
            switch (state)
            {
                case UserEditState.Blocked:
                    AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.ShowWating", ShowWaiting);
                    break;
                case UserEditState.ClickersBlocked:
                    AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
                    break;
                case UserEditState.Unblocked:
                    var callback = _clickerCallback;
                    if (callback == null)
                    {
                        AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", HideWaiting);
                    }
                    else
                    {
                        // The queued actions are taken and cleared before dispatch, so each runs
                        // once, after the indicator is hidden.
                        _clickerCallback = null;
                        AppModel.MainThread.DispatchOrEnqueue(
                            "WaitingViewManager.HideWating+Callback",
                            () =>
                            {
                                HideWaiting();
                                callback();
                            });
                    }
                    break;
            }
        }

        private void ShowWaiting()
        {
            Active.Set(true);
        }

        private void HideWaiting()
        {
            Active.Set(false);
        }
    }
}
