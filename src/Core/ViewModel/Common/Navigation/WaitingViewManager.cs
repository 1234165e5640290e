/*
 * Combines two blocking states, one pushed by UserEditCmdQueue and one set by callers, into the
 * Active flag for a waiting view. Whenever either state changes, the combined state shows the
 * waiting view, hides it, or hides it and then runs clicker actions that were held while the queue
 * was not unblocked. The work is handed to AppModel.MainThread.DispatchOrEnqueue.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    using System;
    using Core.Model;
    using Core.Model.Network.GameServer;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;

    /* 3 states of blocking game
     * 1.waiting for server command: 'UserEditCmdQueue' status 'Blocked'
     * 2.waiting for server result 'UserEditCmdQueue' status 'ClickersBlocked'
     * 3.unblocked 'UserEditCmdQueue' status 'Unblocked'
     */
    public class WaitingViewManager:SimpleContext
    {
        /// <summary>
        /// Set to true by ShowWaiting and false by HideWaiting; both run through the main-thread
        /// dispatch in OnStateChanged.
        /// </summary>
        public readonly BoolProperty Active = new BoolProperty(false);
        
        //States for combination
        private UserEditState _queueState = UserEditState.Unblocked;
        /// <summary>
        /// Set only through SetWaitingView and cleared by Reset.
        /// </summary>
        private UserEditState _customState = UserEditState.Unblocked;
        
        //keep single callback fro simplification
        private Action _clickerCallback;
        
        /// <summary>
        /// Subscribes to a static event of UserEditCmdQueue, so every instance receives queue state
        /// changes.
        /// </summary>
        public WaitingViewManager()
        {
            UserEditCmdQueue.StateChanged += OnUserEditCmdQueueStateChanged;
        }
        
        public void DoClickerAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            
            // Only the queue state decides; a blocking custom state alone does not delay the
            // action.
            if (_queueState == UserEditState.Unblocked)
            {
                action();
            }
            else
            {
                // Held actions are combined into one delegate and run together, in the order they
                // were added, at the next change that resolves to Unblocked.
                _clickerCallback += action;
            }
        }
        
        public void SetWaitingView(UserEditState state)
        {
            OnCustomStateChanged(state);
        }
        
        /*
         * reset when it would never be show again
         * */
        public void Reset()
        {
            // Only the stored states are cleared; Active and any held clicker actions keep their
            // values until the next state change.
            _queueState = UserEditState.Unblocked;
            _customState = UserEditState.Unblocked;
        }
        
        private void OnCustomStateChanged(UserEditState obj)
        {
            _customState = obj;
            OnStateChanged();
        }
        
        private void OnUserEditCmdQueueStateChanged(UserEditState obj)
        {
            _queueState = obj;
            OnStateChanged();
        }
        
        private void OnStateChanged()
        {
            var queue = _queueState;
            var custom = _customState;

            // Takes whichever of the two states has the larger underlying enum value, so a caller
            // cannot lower what the queue reports, and the queue cannot lower what a caller set.
            var maxState = (UserEditState)Math.Max((int) queue, (int) custom);
            
            switch (maxState)
            {
            case UserEditState.Blocked:
                AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.ShowWating", ShowWaiting);
                break;
            case UserEditState.ClickersBlocked:
                AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", () => HideWaiting());
                break;
            case  UserEditState.Unblocked:
                // The held actions are copied and the field cleared before dispatch, so a later
                // state change cannot run them a second time.
                var callback = _clickerCallback;
                if(callback == null)
                {
                    AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating", () => HideWaiting());
                    break;
                }
                
                _clickerCallback = null;
                AppModel.MainThread.DispatchOrEnqueue("WaitingViewManager.HideWating+Callback", () =>
                    {
                        HideWaiting();
                        callback();
                    }
                );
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
