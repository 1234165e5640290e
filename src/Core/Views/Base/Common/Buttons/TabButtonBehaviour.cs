/*
 * Stores a single click callback and runs it from OnClick. TabManager adds one to each button,
 * with a callback that selects that button's tab.
 */
using System;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public class TabButtonBehaviour : MonoBehaviour
    {

        #region Fields

        protected Action _click;

        #endregion

        #region Public

        /// <summary>
        /// Replaces any earlier callback; it does not add to it.
        /// </summary>
        public void SetClickCallback(Action callback)
        {
            _click = callback;
        }

        #endregion

        /// <summary>
        /// With no callback set, a click does nothing.
        /// </summary>
        protected void OnClick()
        {
            if (_click != null)
            {
                _click();
            }
        }
    }
}
