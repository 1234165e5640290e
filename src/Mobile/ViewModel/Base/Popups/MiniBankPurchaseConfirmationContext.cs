/*
 * Holds the state for a purchase confirmation popup; all of its behaviour comes from the base
 * class.
 */
using System;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class MiniBankPurchaseConfirmationContext : MiniBankContext<MiniBankPurchaseConfirmationContext.State>
    {
        #region api

        public class State : BaseState
        {
            /// <summary>
            /// Passes the price with no additional resources; the bool callback, deadline and both
            /// texts are optional.
            /// </summary>
            public State(Resources price,
                Action onOkcallback,
                string text = null,
                string buttonText = null,
                DateTime? deadLine = null,
                Action<bool> onOkCallbackWithBool = null) : base(price, null, onOkcallback, onOkCallbackWithBool,
                deadLine,
                text, buttonText)
            {
            }
        }

        #endregion
    }
}
