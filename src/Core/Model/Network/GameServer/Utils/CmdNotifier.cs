/*
 * Tracks one command's lifecycle as a small state machine and delivers its callbacks. Each
 * callback can be registered once. The On* methods check the current state and advance it:
 * Inactive to Active on starting, Active to Finishing on ok or error, and Finishing back to
 * Inactive on finished. They then hand the callback to Dispatch, and a call in the wrong state is
 * logged and ignored without firing anything. Dispatch drops callbacks for game commands outside
 * the current session, and a notifier created on the main thread runs its callbacks there, queuing
 * them when raised from other threads.
 */
using System;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Model.Network.GameServer.Utils {
    public class CmdNotifier<TCmd> where TCmd: ICmd {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly TCmd _cmd;
        private Action<TCmd> _onCancelled;
        private Action<TCmd> _onStarting;
        private Action<TCmd> _onRequestStart;
        private Action<TCmd> _onOk;
        private Action<TCmd> _onError;
        private Action<TCmd> _onFinished;

        private CmdState _state;

        // Switched false for synchronous command execution
        private bool _enqueueToMainThread;

        public CmdNotifier(TCmd cmd) {
            _cmd = cmd;
            // Captured once at construction, so a notifier created off the main thread runs its
            // callbacks directly on whatever thread raises them.
            _enqueueToMainThread = AppModel.MainThread.IsCurrent;
        }

        public void SwitchToSyncMode() {
            _enqueueToMainThread = false;
        }

        /// <summary>
        /// Each setter accepts a non-null action only once; a second registration throws rather
        /// than replacing or chaining the first.
        /// </summary>
        public void SetOnCancelled(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onCancelled != null) {
                throw new InvalidOperationException("OnCancelled action is already set");
            }
            _onCancelled = action;
        }

        public void SetOnStarting(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onStarting != null) {
                throw new InvalidOperationException("OnStarting action is already set");
            }
            _onStarting = action;
        }

        public void SetOnRequestStart(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onRequestStart != null) {
                throw new InvalidOperationException("OnRequestStart action is already set");
            }
            _onRequestStart = action;
        }

        public void SetOnOk(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onOk != null) {
                throw new InvalidOperationException("OnOk action is already set");
            }
            _onOk = action;
        }

        public void SetOnError(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onError != null) {
                throw new InvalidOperationException("OnError action is already set");
            }
            _onError = action;
        }

        public void SetOnFinished(Action<TCmd> action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            if (_onFinished != null) {
                throw new InvalidOperationException("OnFinished action is already set");
            }
            _onFinished = action;
        }

        /// <summary>
        /// Cancellation is only reported before start and leaves the state Inactive, so the command
        /// may still be started afterwards.
        /// </summary>
        public void OnCancelled() {
            if (_state != CmdState.Inactive) {
                Log.ErrorFormat("{0}: invalid command state {1}, OnCancelled() expected Inactive", _cmd.Tag, _state);
                return;
            }

            Dispatch(_onCancelled);
        }

        public void OnStarting() {
            if (_state != CmdState.Inactive) {
                Log.ErrorFormat("{0}: invalid command state {1}, OnStarting() expected Inactive", _cmd.Tag, _state);
                return;
            }
            _state = CmdState.Active;

            Dispatch(_onStarting);
        }

        /// <summary>
        /// Can fire any number of times while Active, since it does not change the state.
        /// </summary>
        public void OnRequestStart() {
            if (_state != CmdState.Active) {
                Log.ErrorFormat("{0}: invalid command state {1}, OnRequestStart() expected Active", _cmd.Tag, _state);
                return;
            }

            Dispatch(_onRequestStart);
        }

        public void OnOk() {
            if (_state != CmdState.Active) {
                Log.ErrorFormat("{0}: invalid command state {1}, OnOk() expected Active", _cmd.Tag, _state);
                return;
            }
            // Ok and error both move to Finishing, so only one of them can fire per run, and
            // OnFinished must follow to return to Inactive.
            _state = CmdState.Finishing;

            Dispatch(_onOk);
        }

        public void OnError() {
            if (_state != CmdState.Active) {
                Log.ErrorFormat("{0}: invalid command state {1}, OnError() expected Active", _cmd.Tag, _state);
                return;
            }
            _state = CmdState.Finishing;

            Dispatch(_onError);
        }

        public void OnFinished() {
            if (_state != CmdState.Finishing)
            {
                Log.ErrorFormat("{0}: invalid command state {1}, OnFinished() expected Finishing", _cmd.Tag, _state);
                return;
            }

            // Returning to Inactive lets the same notifier serve another run of the command.
            _state = CmdState.Inactive;

            Dispatch(_onFinished);
        }

        /// <summary>
        /// The state has already changed before Dispatch is called, so a missing callback or a
        /// dropped session still advances the lifecycle.
        /// </summary>
        private void Dispatch(Action<TCmd> action) {
            if (action == null) {
                return;
            }

            // Prevent session gap overlapping
            var gameCmd = _cmd as IGameCmd;
            // Game commands whose session is no longer current get no callbacks at all.
            if (gameCmd != null && !GameCmdCoordinator.IsCurrentSession(gameCmd)) {
                return;
            }

            try {
                // Runs inline in sync mode or when already on the main thread; otherwise the
                // callback is queued with the command tag and runs later.
                if (!_enqueueToMainThread || AppModel.MainThread.IsCurrent) {
                    action(_cmd);
                } else {
                    var eventQueue = AppModel.MainThread.EventQueue;
                    if (eventQueue == null) {
                        // Without a queue the callback is silently skipped.
                        return;
                    }
                    eventQueue.Enqueue(_cmd.Tag, action, _cmd);
                }
            } catch (Exception ex) {
                // Exceptions from an inline callback or from enqueuing are logged and swallowed,
                // so the caller's state transition still completes.
                Log.Error(string.Format("{0}: notification error - {1}", _cmd.Tag, ex.Message), ex);
            }
        }
    }
}
