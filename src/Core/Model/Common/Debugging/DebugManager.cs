/*
 * Holds debug switches that add delays and failures to command processing, plus a one-shot skip of
 * purchase validation. The setters and the consuming methods share one lock. CommandProcess and
 * MustSkipPaymentValitation read and reset the one-shot flags inside that lock. Each armed
 * one-shot flag therefore affects a single consuming call, even across threads.
 */
using System;
using System.Threading;
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Common.Debugging {
    public class DebugManager {
        private bool _commandWithPause;
        private bool _commandWithPauseAndError;
        private bool _allCommandsWithPause;

        private ErrorCode? _nextLogicExceptionCode;
        private bool _mustSkipNextPurchaseValitation;

        private readonly object _syncObject = new object();

        public void SetPauseForNextCommand() {
            lock (_syncObject) {
                _commandWithPause = true;
            }
        }

        public void SetPauseAndErrorForNextCommand() {
            lock (_syncObject) {
                _commandWithPauseAndError = true;
            }
        }

        public void ToggleAllCommandsPause() {
            lock (_syncObject) {
                _allCommandsWithPause = !_allCommandsWithPause;
            }
        }

        public void SetNextLogicException(ErrorCode code) {
            lock (_syncObject) {
                _nextLogicExceptionCode = code;
            }
        }

        public void CommandProcess() {
            bool commandWithPause;
            bool commandWithPauseAndError;
            bool allCommandsWithPause;
            ErrorCode? nextLogicExceptionCode;

            // Snapshots all flags and clears the one-shot ones under the lock, then sleeps or
            // throws outside it, so setters are not blocked during a pause. The all-commands
            // toggle is only read here, never cleared.
            lock (_syncObject) {
                commandWithPause = _commandWithPause;
                commandWithPauseAndError = _commandWithPauseAndError;
                allCommandsWithPause = _allCommandsWithPause;
                nextLogicExceptionCode = _nextLogicExceptionCode;
                _commandWithPause = false;
                _commandWithPauseAndError = false;
                _nextLogicExceptionCode = null;
            }

            // A pending logic error wins: it throws before any pause. Pause flags taken in the
            // same snapshot were already cleared and are lost.
            if (nextLogicExceptionCode != null) {
                throw new ClientLogicException(nextLogicExceptionCode.Value, "dummy error");
            }

            // Only one branch runs. The persistent toggle gives a 2-second pause and overrides any
            // one-shot pause or pause-with-error flag consumed in the same call.
            if (allCommandsWithPause) {
                Thread.Sleep(2000);
            }
            else if (commandWithPause) {
                Thread.Sleep(5000);
            }
            else if (commandWithPauseAndError) {
                Thread.Sleep(5000);
                throw new Exception("dummy error");
            }
        }
        
        public void SetSkipNextPurchaseValidation(){
            lock (_syncObject) {
                _mustSkipNextPurchaseValitation = true;
            }
        }

        public bool MustSkipPaymentValitation() {
            // Read and reset together under the lock, so one SetSkipNextPurchaseValidation call
            // lets a single caller see true.
            bool mustSkip;
            lock (_syncObject) {
                mustSkip = _mustSkipNextPurchaseValitation;
                _mustSkipNextPurchaseValitation = false;
            }
            return mustSkip;
        }

        public static void DebugHelper() { }
    }
}
