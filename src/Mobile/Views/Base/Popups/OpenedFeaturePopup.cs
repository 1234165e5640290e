/*
 * Popup view bound to OpenedFeaturePopupContext, keyed as PopupType.OpenedFeaturePopup.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class OpenedFeaturePopup : Popup<OpenedFeaturePopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.OpenedFeaturePopup;
            }
        }

        /// <summary>
        /// Sets the context's AllowClose flag to true; nothing in this class sets it back to false.
        /// </summary>
        public void AllowClose()
        {
            Context.AllowClose.Set(true);
        }
    }
}
