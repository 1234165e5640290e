/*
 * Popup that holds a military change-name context as a readonly field.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Military.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryChangeNamePopupContext : PopupContext
    {
        public readonly MilitaryChangeNameContext ChangeName = new MilitaryChangeNameContext();
    }
}
