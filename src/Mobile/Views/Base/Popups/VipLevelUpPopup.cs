/*
 * Modal popup view bound to VipLevelUpContext and keyed as PopupType.VipLevelUpPopup.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Forms.VipStatus;

    public class VipLevelUpPopup : Popup<VipLevelUpContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.VipLevelUpPopup;
            }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Sets the context's AllowClose flag to true; this class never resets it, so once set it
        /// stays set for that context.
        /// </summary>
        public void AllowClose()
        {
            Context.AllowClose.Set(true);
        }
    }
}
