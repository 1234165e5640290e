/*
 * Binds the contacts-note popup view to ContactsNoteContext and reports
 * PopupType.ContactsNotePopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ContactsNotePopup : Popup<ContactsNoteContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ContactsNotePopup; }
        }
    }
}
