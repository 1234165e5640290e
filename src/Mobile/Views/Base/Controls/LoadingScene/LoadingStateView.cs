/*
 * Initializes the loading state context on Start. On Escape or Menu it cancels whichever popup is
 * open.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.Loading;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.LoadingScene
{
    public class LoadingStateView : BaseView<LoadingStateContext>
    {
        protected void Start()
        {
            Context.Init();
        }

        protected void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
            {
                return;
            }
            // Nothing is cancelled when no popup is open.
            var popupType = AppViewModel.Alerts.OpenedPopupType;
            if (popupType != null)
            {
                AppViewModel.Alerts.TryCancel(popupType.Value);
            }
        }
    }
}
