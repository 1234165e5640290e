/*
 * Drives an informational teleport popup whose move action closes the popup and every open form,
 * then opens the map in teleport mode. Closing this popup passes true to Close, while the other
 * popups here pass false.
 */
using Assets.Core.Model;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class TeleportInfoPopupContext : PopupContext
    {
        #region Init
        public TeleportInfoPopupContext()
        {
        }

        #endregion

        #region UI Event handlers
        public void OnMove()
        {
            ClosePopup();
            AppViewModel.Forms.Close();
            AppViewModel<MainSceneManager>.Impl.OpenMapWithTeleport();
        }
        public override void ClosePopup()
        {
            Close(true);
        }
        #endregion
    }
}
