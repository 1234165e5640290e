/*
 * Declares a popup bound to MilitaryContactsNoteContext whose Type property always reports
 * PopupType.ContactsNotePopup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryContactsNotePopup : Popup<MilitaryContactsNoteContext> {
        public override PopupType Type { get { return PopupType.ContactsNotePopup; } }
    }
}
