/*
 * Shows a chain of alert popups one after another, then runs a final action. Each check runs only
 * when its turn comes. A check that returns false is skipped. One that returns true shows its
 * message, and the chain moves on only if the user answers Yes or Ok, so any other answer ends it
 * without the final action.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Misc
{
	public class AlertSequence
	{
		public delegate bool Check();

		public class AlertCheck
		{
			public Check CheckIsShowAlert;
			public string AlertMessage;
		}

		private readonly Action _finalAction;
		private readonly AlertCheck[] _list;
		private readonly DialogResult _buttons;

		public AlertSequence(Action finalAction, params AlertCheck[] alertCheckList)
		{
			_finalAction = finalAction;
			_list = alertCheckList;
			// Without a buttons argument, each popup offers Yes and No.
			_buttons = DialogResult.Yes | DialogResult.No;
		}

		public AlertSequence(Action finalAction, DialogResult buttons, params AlertCheck[] alertCheckList)
		{
			_finalAction = finalAction;
			_list = alertCheckList;
			_buttons = buttons;
		}

		public void StartProcess()
		{
			Process(0);
		}

		/// <summary>
		/// state is the index of the next check. Skipped checks recurse at once, while shown ones
		/// resume from the popup callback.
		/// </summary>
		public void Process(int state)
		{
			if (state < _list.Length)
			{
				if (_list[state].CheckIsShowAlert())
				{
					ShowAlertPopup(_list[state].AlertMessage, () => Process(++state));
				}
				else
				{
					Process(++state);
				}
			}
			else
			{
				_finalAction();
			}
		}

		protected void ShowAlertPopup(string message, Action callback)
		{
			AppViewModel.Alerts.OpenSync(PopupType.AlertPopup, new AlertPopupContextState
				{
					Buttons = _buttons,
					IsCancellable = true,
					Message = Localizer.Instance.Localize(message),
					OnDialogResult = result =>
						{
							if (result == DialogResult.Yes || result == DialogResult.Ok)
							{
								callback();
							}
						}
				});
		}
	}
}
