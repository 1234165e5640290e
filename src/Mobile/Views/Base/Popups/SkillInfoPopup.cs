/*
 * Popup view bound to SkillInfoPopupContext that reports PopupType.SkillInfoPopup as its key, with
 * no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    internal class SkillInfoPopup : Popup<SkillInfoPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.SkillInfoPopup;
            }
        }
    }
}
