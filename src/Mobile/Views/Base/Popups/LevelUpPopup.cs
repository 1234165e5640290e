/*
 * Popup view bound to LevelUpContext that reports PopupType.LevelUpPopup as its key and overrides
 * IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class LevelUpPopup : Popup<LevelUpContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.LevelUpPopup;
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
