/*
 * Runs a chain of optional confirmation alerts before an action. Each AlertCheck decides whether
 * its message is shown. A shown alert continues the chain only on Yes or Ok, and once every check
 * is passed the final action runs.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.Model.Common.Localization;
using System;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class AlertSequence
    {
        private readonly Action _finalAction;
        private readonly AlertCheck[] _list;

        private readonly DialogResult _buttons;

        public AlertSequence(Action finalAction, params AlertCheck[] alertCheckList)
        {
            _finalAction = finalAction;
            _list = alertCheckList;
            // The default buttons are Yes and No, combined as flags.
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
        /// Recursive walk: with checks [false, true], index 0 is skipped, index 1 opens an alert
        /// and waits, and Yes there calls Process(2), which runs the final action; an empty list
        /// runs it at once.
        /// </summary>
        public void Process(int state)
        {
            if (state < _list.Length)
            {
                if (_list[state].CheckIsShowAlert())
                    ShowAlertPopup(_list[state].AlertMessage, () => Process(++state));
                else
                    Process(++state);
            }
            else
                _finalAction();

        }

        protected void ShowAlertPopup(string message, Action callback)
        {
            AppViewModel.Alerts.OpenSync(PopupType.AlertPopup, new AlertPopupContextState
            {
                Buttons = _buttons,

                IsCancellable = true,

                Message = Localizer.Instance.Localize(message),

                OnDialogResult = (DialogResult result) =>
                {
                    // Any other result ends the sequence without running the final action.
                    if (result == DialogResult.Yes || result == DialogResult.Ok)
                    {
                        callback();
                    }
                }
            });
        }

        public delegate bool Check();

        public class AlertCheck
        {
            public Check CheckIsShowAlert;
            public string AlertMessage;
        }
    }
}
