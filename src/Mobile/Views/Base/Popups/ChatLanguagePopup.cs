/*
 * Binds the chat-language popup view to ChatLanguagePopupContext and reports
 * PopupType.ChatLanguagePopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ChatLanguagePopup : Popup<ChatLanguagePopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatLanguagePopup; }
        }
    }
}
