/*
 * Runs a list of asynchronous steps in order as one command. Each step receives Handle as its
 * completion callback: calling it with null moves on to the next step, and calling it with an
 * exception ends the command in error. Stop installs a callback that is checked before each step
 * and outcome, and once it is set, that callback is dispatched to the main thread in place of any
 * further notification.
 */
using System;
using System.Reflection;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.ViewModel;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public class ComplexCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// A step that never invokes its callback leaves the command unfinished.
        /// </summary>
        private readonly Action<Action<Exception>>[] _steps;
        /// <summary>
        /// Marked volatile so that a Stop from another thread is seen by the next check.
        /// </summary>
        private volatile Action _stopCallback;
        /// <summary>
        /// Incremented before the step runs, so a step that calls back synchronously re-enters
        /// Handle with the next index.
        /// </summary>
        private int _i;

        public ComplexCmd(params Action<Action<Exception>>[] steps) : base("ComplexCmd")
        {
            _steps = steps;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Handle(null);
        }

        public void Stop(Action callback)
        {
            _stopCallback = callback;
        }

        /// <summary>
        /// A non-null exception ends in error, and running out of steps ends in success. A step
        /// that throws synchronously is reported through OnError.
        /// </summary>
        private void Handle(Exception ex)
        {
            if (StopIfNeed())
                return;

            try
            {
                if (ex != null)
                {
                    OnError(ex);
                    return;
                }

                if (_i < _steps.Length)
                {
                    try
                    {
                        _steps[_i++](Handle);
                    }
                    catch (Exception e)
                    {
                        OnError(e);
                    }
                }
                else
                {
                    OnOk();
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Logs every exception except a CreatedWithStacktraceException whose MustBeLogged is
        /// false. Logging happens even when a stop is pending.
        /// </summary>
        private void OnError(Exception ex)
        {
            var custom = ex as CreatedWithStacktraceException;
            if (custom == null || custom.MustBeLogged)
                Log.Error("Step error", ex);

            if (StopIfNeed())
                return;

            FaultDto = new FaultDto(ex);

            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            if (StopIfNeed())
                return;

            Notifier.OnOk();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Returns true whenever a stop callback is set, and queues that callback again on each
        /// such check. If dispatching throws, the app restarts with the default login parameters.
        /// </summary>
        private bool StopIfNeed()
        {
            try
            {
                if (_stopCallback == null)
                    return false;

                AppModel.MainThread.DispatchOrEnqueue("ComplexCmd.Stop", _stopCallback);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error at execution callback! Restarting...", ex);
                AppViewModel.Restart(LoginParams.Default());
                return true;
            }
        }
    }
}
