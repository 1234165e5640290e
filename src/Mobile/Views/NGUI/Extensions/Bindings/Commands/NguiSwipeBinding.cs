/*
 * Runs the bound command each time the SwipeHandler reports a finished swipe, taking the handler
 * from the same GameObject when none is assigned. Without a handler it does nothing.
 */
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Swipe;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Commands
{
    public class NguiSwipeBinding : CommandBinding
    {
        public SwipeHandler SwipeHandler;

        protected override void OnStart()
        {
            if (SwipeHandler == null)
            {
                SwipeHandler = GetComponent<SwipeHandler>();
            }
            if (SwipeHandler != null)
            {
                SwipeHandler.OnSwipeDone += InvokeCommand;
            }
        }
    }
}
