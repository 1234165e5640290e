/*
 * Runs a list of device auth actions one at a time through an IAuthActionsProcessor. Each call to
 * Next hands the next action to the processor together with the chain, so the processor can call
 * Next again with that action's result. When the list is used up, the chain saves state and fires
 * the ok callback. Break ends the chain early, either restoring or saving state, and fires the
 * break callback. Extend queues extra actions ahead of the remaining ones.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
    public class AuthActionsChain
    {
        private readonly IAuthActionsProcessor _processor;
        /// <summary>
        /// Stored by reference, so Extend inserts into the caller's list.
        /// </summary>
        private readonly List<Login.DeviceAuthAction> _actions;
        private readonly List<Login.DeviceAuthActionResult> _results;

        private Action<AuthActionsChain> _okCallback;
        private Action<AuthActionsChain> _breakCallback;

        /// <summary>
        /// Index of the next action to hand out; it equals the action count once every action has
        /// been handed out.
        /// </summary>
        private int _currentActionIndex;
        private bool _done;
        private bool _break;

        public AuthActionsChain(IAuthActionsProcessor processor, List<Login.DeviceAuthAction> actions)
        {
            if (processor == null)
            {
                throw new ArgumentNullException("processor");
            }
            if (actions == null || actions.Count == 0)
            {
                throw new ArgumentException("actions");
            }
            _actions = actions;
            _processor = processor;
            _results = new List<Login.DeviceAuthActionResult>();
        }

        /// <summary>
        /// Readable only after the chain finishes or breaks; null results passed to Next are not
        /// recorded.
        /// </summary>
        public List<Login.DeviceAuthActionResult> Results
        {
            get
            {
                if (!_done)
                {
                    throw new InvalidOperationException("This result not done yet!");
                }
                return _results;
            }
        }

        public bool IsBreak
        {
            get { return _break; }
        }

        /// <summary>
        /// Each callback can be set only once, and returning this allows chained setup.
        /// </summary>
        public AuthActionsChain SetOnOk(Action<AuthActionsChain> callback)
        {
            if (_okCallback != null)
            {
                throw new InvalidOperationException("Callback already set");
            }
            _okCallback = callback;
            return this;
        }

        public AuthActionsChain SetOnBreak(Action<AuthActionsChain> callback)
        {
            if (_breakCallback != null)
            {
                throw new InvalidOperationException("Callback already set");
            }
            _breakCallback = callback;
            return this;
        }

        public void Next(Login.DeviceAuthActionResult result)
        {
            if (_done)
            {
                throw new InvalidOperationException("This result already done!");
            }
            if (result != null)
            {
                _results.Add(result);
            }

            // Completion is detected on the call after the last action reports back. With two
            // actions, Next() starts A, A's Next(r1) starts B, and B's Next(r2) finishes the
            // chain.
            if (_currentActionIndex == _actions.Count)
            {
                _done = true;
                _processor.SaveState();
                if (_okCallback != null)
                {
                    _okCallback(this);
                }
            }
            else
            {
                var currentAction = _actions[_currentActionIndex];
                // The index advances before Process, because the processor may call Next
                // synchronously and must see the following index.
                _currentActionIndex++;
                _processor.Process(currentAction, this);
            }
        }

        /// <summary>
        /// Moves on with no result to record.
        /// </summary>
        public void Next()
        {
            Next(null);
        }

        public void Extend(List<Login.DeviceAuthAction> actions)
        {
            if (_done)
            {
                throw new InvalidOperationException("This result already done!");
            }

            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // Inserted at the current index, so the new actions run right after the one in
            // progress and before the rest.
            _actions.InsertRange(_currentActionIndex, actions);
        }

        public void Break(bool restore)
        {
			if (_done)
			{
				throw new InvalidOperationException("This result already done!");
			}
			// Marks the chain done, so any later Next, Extend or Break call throws and Results
			// becomes readable.
			_done = true;
            _break = true;
            if (restore)
            {
                _processor.RestoreState();
            }
            else
            {
                _processor.SaveState();
            }
            if (_breakCallback != null)
            {
                _breakCallback(this);
            }
        }
    }
}
