/*
 * Backs an on-screen keypad for entering map coordinates X and Y or a tower index, then applying
 * them through a callback. SelectedInput picks which field the digit, minus, backspace and clear
 * buttons edit. Each field keeps an int backing value mirrored into its string property, with its
 * magnitude capped at Limit. A minus pressed on a zero coordinate is held in RememberMinusX/Y and
 * shown as "-" until a digit arrives. OnApply passes X and Y straight to the callback given to
 * Set, or, when a tower index is entered, first looks up that tower's position through a server
 * command.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class MapPosContext : SimpleContext
    {
        public enum Inputs
        {
            X,
            Y,
            Tower
        }
        /// <summary>
        /// Largest magnitude any field accepts; typing past it snaps to 50000, or -50000 for a
        /// negative coordinate.
        /// </summary>
        protected const int Limit = 50000;
        private int _x;
        private int _y;
        private int _tower;
        /// <summary>
        /// Set when minus is pressed on a zero coordinate, so the next digit yields a negative
        /// number even though -0 cannot be stored in an int.
        /// </summary>
        protected bool RememberMinusX;
        protected bool RememberMinusY;

        public readonly StringProperty X = new StringProperty("0");
        public readonly StringProperty Y = new StringProperty("0");
        public readonly StringProperty Tower = new StringProperty();
        public readonly IntProperty SelectedInput = new IntProperty();
        public readonly BoolProperty IsShowMapPosInput = new BoolProperty();
        public readonly BoolProperty BlockInput = new BoolProperty();

        public MapPosContext()
        {

        }

        protected override void OnEnabled()
        {
            // Each enable starts on X with the keypad hidden.
            SelectedInput.Set((int)Inputs.X);
            IsShowMapPosInput.Set(false);
        }

        private Action<int, int> _onApply;
        /// <summary>
        /// Stores the callback OnApply calls with the final X and Y; returns this for chaining.
        /// </summary>
        public MapPosContext Set(Action<int, int> func)
        {
            _onApply = func;
            return this;
        }

        protected void AddDigit(int digit)
        {
            switch ((Inputs)SelectedInput.Value)
            {
                case Inputs.X:
                    AddDigit(digit, X, ref _x, ref RememberMinusX);
                    break;

                case Inputs.Y:
                    AddDigit(digit, Y, ref _y, ref RememberMinusY);
                    break;

                case Inputs.Tower:
                    // Tower has no sign; e.g. 1234 then 5 gives 12345, and one more digit gives
                    // 123450, capped to 50000.
                    _tower = _tower * 10 + digit;
                    if (_tower > Limit)
                        _tower = Limit;
                    Tower.Set(_tower);
                    break;
            }
        }

        protected void AddDigit(int digit, StringProperty prop, ref int val, ref bool rememberMinus)
        {
            // A negative value also sets the flag, so the sign survives Math.Abs below.
            if (val < 0)
                rememberMinus = true;

            // Example: -12 then 3 sets the flag, computes 12*10+3 = 123 and negates it to -123;
            // after "-" on 0 then 7, the flag is already set and gives -7. The flag is cleared
            // after each use.
            val = Math.Abs(val) * 10 + digit;
            if (Math.Abs(val) > Limit)
                val = Limit;

            if (rememberMinus)
            {
                val = -val;
                rememberMinus = false;
            }
            prop.Set(val);
        }

        protected void RemoveDigit()
        {
            bool notZero;
            switch ((Inputs)SelectedInput.Value)
            {
                case Inputs.X:
                    // Backspace on zero drops a pending lone minus, so a field showing "-" goes
                    // back to 0.
                    if (_x == 0)
                        RememberMinusX = false;
                    // Records whether the field was negative before truncation.
                    notZero = (_x < 0 || RememberMinusX);
                    // Integer division truncates toward zero: -123 becomes -12, -5 becomes 0.
                    _x /= 10;
                    X.Set(_x);
                    // When a negative value shrinks to 0, OnClickMinus runs on the zero, so the
                    // field shows "-" with the flag set instead of "0"; e.g. -5 then backspace
                    // shows "-".
                    if (notZero && _x == 0)
                        OnClickMinus();
                    break;

                case Inputs.Y:
                    if (_y == 0)
                        RememberMinusY = false;
                    notZero = (_y < 0 || RememberMinusY);
                    _y /= 10;
                    Y.Set(_y);
                    if (notZero && _y == 0)
                        OnClickMinus();
                    break;

                case Inputs.Tower:
                    _tower /= 10;
                    Tower.Set(_tower);
                    break;
            }
        }

        /// <summary>
        /// Acts only on X and Y; with Tower selected nothing changes.
        /// </summary>
        public void OnClickMinus()
        {
            switch (SelectedInput.Value)
            {
                case (int)Inputs.X:
                    _x = -_x;
                    var xVal = _x.ToString();
                    if (_x == 0)
                    {
                        xVal = "-";
                        RememberMinusX = true;
                    }
                    X.Set(xVal);
                    break;
                case (int)Inputs.Y:
                    _y = -_y;
                    var yVal = _y.ToString();
                    if (_y == 0)
                    {
                        yVal = "-";
                        RememberMinusY = true;
                    }
                    Y.Set(yVal);
                    break;
            }
        }

        public void OnClickBackspace()
        {
            RemoveDigit();
        }

        public void OnClearCoord()
        {
            switch (SelectedInput.Value)
            {
                case (int)Inputs.X:
                    _x = 0;
                    X.Set(_x);
                    break;
                case (int)Inputs.Y:
                    _y = 0;
                    Y.Set(_y);
                    break;
                case (int)Inputs.Tower:
                    _tower = 0;
                    Tower.Set(_tower);
                    break;
            }
        }

        protected void OnClearAll()
        {
            X.Set(_x = 0);
            Y.Set(_y = 0);
            Tower.Set(_tower = 0);
        }

        public void OnEnterX()
        {
            SelectedInput.Set((int)Inputs.X);
        }

        public void OnEnterTowerIndex()
        {
            SelectedInput.Set((int)Inputs.Tower);
        }

        public void OnEnterY()
        {
            SelectedInput.Set((int)Inputs.Y);
        }

        public void OnApply()
        {
            // Any tower index other than "0" takes precedence over X and Y.
            if (Tower.Value != "0")
            {
                int towerIndex;

                // Text that does not parse shows the not-found message and leaves the keypad open.
                if (Int32.TryParse(Tower.Value, out towerIndex))
                {
                    // The callback runs only inside IfOk, using the response Dto position with X
                    // and Y cast to int.
                    new GetLocationPositionCmd(towerIndex)
                        .IfOk(cmd =>
                        {
                            var resultCmd = cmd as GetLocationPositionCmd;
                            if (resultCmd != null && resultCmd.Response.Dto != null)
                            {
                                _onApply((int)resultCmd.Response.Dto.X, (int)resultCmd.Response.Dto.Y);
                            }
                            else
                            {
                                // When the response has no Dto, the not-found message shows, and
                                // the keypad still closes below.
                                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-alert-towerNotFound", Tower.Value), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                            }
                            //close dialog box
                            OnHide();
                        }).Execute();
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-alert-towerNotFound", Tower.Value), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                }
            }
            else
            {
                // Set must have been called beforehand; a null _onApply throws here.
                _onApply(_x, _y);
                OnHide();
            }
        }

        public void OnShowHide()
        {
            // Opening the keypad selects X and zeroes all fields; closing keeps the values.
            IsShowMapPosInput.Set(!IsShowMapPosInput.Value);

            if (IsShowMapPosInput.Value)
            {
                SelectedInput.Set((int)Inputs.X);
                OnClearAll();
            }
        }

        public void OnHide()
        {
            IsShowMapPosInput.Set(false);
        }

        /// <summary>
        /// Each digit button goes through AddDigit, which edits the currently selected field.
        /// </summary>
        public void OnClick1() { AddDigit(1); }
        public void OnClick2() { AddDigit(2); }
        public void OnClick3() { AddDigit(3); }
        public void OnClick4() { AddDigit(4); }
        public void OnClick5() { AddDigit(5); }
        public void OnClick6() { AddDigit(6); }
        public void OnClick7() { AddDigit(7); }
        public void OnClick8() { AddDigit(8); }
        public void OnClick9() { AddDigit(9); }
        public void OnClick0() { AddDigit(0); }
    }
}
