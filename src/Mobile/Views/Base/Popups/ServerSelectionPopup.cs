/*
 * Popup view bound to ServerSelectionPopupContext that reports PopupType.ServerSelectionPopup as
 * its key and overrides IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ServerSelectionPopup : Popup<ServerSelectionPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ServerSelectionPopup;
            }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }
    }
}
