/*
 * Binds the chat-user popup view to ChatUserContext and reports PopupType.ChatUserPopup as its
 * type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class ChatUserPopup : Popup<ChatUserContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChatUserPopup; }
        }
    }
}
