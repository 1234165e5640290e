/*
 * Popup bound to a ChangeDragonNamePopupContext. It only reports its type as ChangeDragonNamePopup
 * and takes all other behaviour from the generic Popup base.
 */
#region using

using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Stormfall.Popups;
using UnityEngine;
using Assets.Core.ViewModel;

#endregion
namespace Assets.Mobile.Views.Stormfall.Popups
{
    public class ChangeDragonNamePopup : Popup<ChangeDragonNamePopupContext>
    {
        #region IPopup implementation
        public override PopupType Type
        {
            get { return PopupType.ChangeDragonNamePopup; }
        }

        #endregion
    }
}
