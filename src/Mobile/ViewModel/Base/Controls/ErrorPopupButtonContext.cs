/*
 * Drives one button of an error dialog: its label, visual state and the dialog result it reports
 * when clicked. For results listed in DialogHelper.ButtonsWithTimer, Set starts a countdown during
 * which the label shows the seconds left and the state is Warning, which blocks Click. A Timer
 * ticks about once a second and queues UpdateButton onto the main thread's event queue until the
 * deadline has passed.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System.Threading;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class ErrorPopupButtonContext : SimpleContext, ISettableContext<ErrorPopupButtonContext.Params>
	{
		public readonly StringProperty Text = new StringProperty();
		public readonly IntProperty StateId = new IntProperty();
		public readonly IntProperty DialogResultId = new IntProperty();
	
		private Action<ErrorDialogResult> _onClick;
		private ErrorDialogResult _errorDialogResult;
		private DateTime? _allowTime;
		private Timer _timer;
		private string _text;
		/// <summary>
		/// Fixed by Set; decides whether the label gets the countdown suffix and whether a timeout
		/// is armed.
		/// </summary>
		private bool _canContainTimer;
		private ButtonState _buttonState;

		public ErrorPopupButtonContext()
		{
		}

		public void Set(Params data)
		{
		    _text = DialogHelper.FetchButtonTextByResult(data.ErrorDialogResult);
			_errorDialogResult = data.ErrorDialogResult;
		    // Must be set before SetTimeout and UpdateButton, which both depend on it.
		    _canContainTimer = DialogHelper.ButtonsWithTimer.Contains(data.ErrorDialogResult);
		    _buttonState = data.State;
			_onClick = data.OnClick;
			if (_canContainTimer)
				SetTimeout(data.TimeoutMs);
			DialogResultId.Set((int) data.ErrorDialogResult);
			UpdateButton();
		}

		private void UpdateButton()
		{
			Text.Set(!_canContainTimer ? _text : GetButtonTextWithTimer());
			StateId.Set((int) GetButtonState());
		}
		
		private void SetTimeout(int timeoutMs)
		{
			// A zero or negative timeout arms nothing, so the button shows its own state and plain
			// text at once.
			if (timeoutMs <= 0)
				return;
			_allowTime = DateTime.UtcNow.AddMilliseconds(timeoutMs);

			// One-shot timer re-armed by Change after each tick; property updates are queued for
			// the main thread rather than made on the timer's thread.
			_timer = new Timer(o =>
			{
				AppModel.MainThread.EventQueue.Enqueue("ErrorPopupContext.Timer", (UpdateButton));
				// The tick that finds the deadline passed has still queued an UpdateButton, which
				// restores the plain state and text.
				if (DateTime.UtcNow > _allowTime.Value)
				{
					_timer.Dispose();
					_timer = null;
				}
				else
					_timer.Change(1000, Timeout.Infinite);
			}, null, 1000, Timeout.Infinite);
		}

		private ButtonState GetButtonState()
		{
			if (_allowTime != null && _allowTime > DateTime.UtcNow)
				return ButtonState.Warning;
			return _buttonState;
		}
		
		private string GetButtonTextWithTimer()
		{
			string timeLeftString = null;
			if (_allowTime != null && _allowTime > DateTime.UtcNow)
			{
				// Uses the Seconds component of the remaining time: 4.7 s left shows " (4s)". With
				// no time left the null suffix leaves just the text.
				timeLeftString = string.Format(" ({0}s)", (_allowTime.Value - DateTime.UtcNow).Seconds);
			}
			return _text + timeLeftString;
		}

		public void Click()
		{
			// Reads the published StateId, so the click stays blocked until the queued
			// UpdateButton after the deadline has run; a button whose own State is Warning never
			// fires.
			if (_onClick != null && StateId.Value != (int) ButtonState.Warning)
				_onClick(_errorDialogResult);
		}
	
	    public class Params
		{
			public ButtonState State;
			public ErrorDialogResult ErrorDialogResult;
			public int TimeoutMs;
			public Action<ErrorDialogResult> OnClick;
		}
    }
}
