/*
 * Turns one chat message into bindable properties for a single row of the chat list. Set takes the
 * current user and a State built by the message list. It stores that state, picks a colour code,
 * and then either fills author details (alliance tag, avatar, name) or fills a localized
 * administrator line. The row remembers the last message it showed, so repeated Set calls for the
 * same message id only update the ban flag. Later click, copy and read actions work from these
 * stored properties and state rather than from fresh model data.
 */
using System;
using System.Linq;

using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Chat.Data;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.Chat
{
    public class ChatFormItemContext : SimpleContext, ISettableContext2<ChatFormItemContext.State>
    {
        /// <summary>
        /// Integer codes written into Color. Set chooses Administrative itself; GetMessageColor
        /// chooses between the other three.
        /// </summary>
        public enum MessageColor
        {
            CurrentUser = 0,
            AllianceMember = 1,
            Standard = 2,
            Administrative = 3
        }

        /// <summary>
        /// Input handed to Set for one row. The caller recomputes Banned on each pass, so Set
        /// applies it even when the message itself is unchanged.
        /// </summary>
        public struct State
        {
            public bool IsAllianceMessage;
            public ChatMessage Message;
            public Action<long, string> OnClick;
            public string RoomId;
            public bool Banned;
        };

        /// <summary>
        /// -1 marks a row with no author, which is what FillAdministrativeMessage sets for
        /// administrator lines.
        /// </summary>
        public readonly LongProperty AuthorId = new LongProperty(-1);
        public readonly LongProperty AuthorSegmentId = new LongProperty(-1);
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty AuthorName = new StringProperty();
        public readonly StringProperty Message = new StringProperty();
        public readonly IntProperty Color = new IntProperty();
        public readonly BoolProperty IsShowCopyIndicator = new BoolProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        public readonly AvatarContext AvatarContext = new AvatarContext();
        public readonly StringProperty AllianceShortName = new StringProperty();
        public readonly BoolProperty ShowClanShortName = new BoolProperty();
        public readonly BoolProperty IsRead = new BoolProperty();
        public readonly BoolProperty IsBanned = new BoolProperty(); 

        public Action<long, string> OnClickEvent;
        /// <summary>
        /// Last accepted input. Its Message drives the same-message check in Set and the read call
        /// in MarkAsRead.
        /// </summary>
        private State _state;
        public bool IsAllianceMessage { get; private set; }
       
        public void Set(Core.Model.Gameplay.UserReadGuard user, State state)
        {
            // Without a message there is nothing to show, so the row keeps its previous content.
            if (state.Message == null)
                return;

            // Applied before the id check so that a ban which starts or ends still updates a row
            // whose message did not change.
            IsBanned.Set(state.Banned);

            // Same message id as last time: the remaining fields are already filled, so the rest
            // is skipped.
            if (_state.Message != null && state.Message.Id == _state.Message.Id)
                return;

            var userNote = Core.Model.AppModel.UserNotes[state.Message.UserId];
            if (userNote != null)
            {
                // VIP is set only when the author's note has an active level above zero. With no
                // note, the flag keeps its previous value.
                IsVip.Set(userNote.ActiveVipLevel != null && userNote.ActiveVipLevel > 0);
            }

            _state = state;
            IsRead.Set(state.Message.IsRead);

            // Stored before the colour is chosen because GetMessageColor reads IsAllianceMessage.
            IsAllianceMessage = state.IsAllianceMessage;
            OnClickEvent = state.OnClick;

            var isAdministrativeMessage = state.Message.AdministrativeMessage != null;
            Color.Set(!isAdministrativeMessage ? (int)GetMessageColor(state.Message.UserId, user) : (int)MessageColor.Administrative);

            if (!isAdministrativeMessage)
                FillUserMessage(state.Message);
            else
                FillAdministrativeMessage(state.Message);
        }

        /// <summary>
        /// Compares message references, not ids, unlike the check inside Set.
        /// </summary>
        public bool Equals(State state)
        {
            return state.Message == _state.Message;
        }

        /// <summary>
        /// Checks in order: the current user's own message, then membership of the user's alliance,
        /// otherwise Standard. The membership test runs only outside alliance tabs and only once
        /// alliance data is loaded. For example, a fellow member's message in the global chat gets
        /// AllianceMember, while the same author in the alliance tab gets Standard.
        /// </summary>
        private MessageColor GetMessageColor(long userId, Core.Model.Gameplay.UserReadGuard user)
        {
            if (user.Id == userId)
                return MessageColor.CurrentUser;

            if (user.Alliance.HasAlliance && !IsAllianceMessage && !user.Alliance.IsLoading)
            {
                var members = user.Alliance.Membership.Members;
                if (members.Any(allianceMember => allianceMember.UserId == userId))
                    return MessageColor.AllianceMember;
            }

            return MessageColor.Standard;
        }

        private void FillUserMessage(ChatMessage message)
        {
            var note = Core.Model.AppModel.UserNotes[message.UserId];
            // The short tag comes from the author's alliance note. Authors with no note or no
            // alliance get the tag cleared.
            if (note != null && note.AllianceId != null)
            {
                var allianceNote = Core.Model.AppModel.AllianceNotes[(long)note.AllianceId];
                if (allianceNote != null)
                {
                    AllianceShortName.Set(allianceNote.ShortName);
                }
            }
            else
            {
                AllianceShortName.Set(null);
            }

            // In alliance tabs every author shares the alliance, so the tag is hidden there.
            ShowClanShortName.Set(AllianceShortName.Value != null && !IsAllianceMessage);

            AvatarContext.Set(note);

            AuthorId.Set(message.UserId);
            AuthorSegmentId.Set(message.UserSegmentId);
            AuthorName.Set(message.UserName);
            Time.Set(Localizer.GetLocalTimeString(message.Time));
            Message.Set(message.Text);
        }

        private void FillAdministrativeMessage(ChatMessage message)
        {
            AuthorId.Set(-1L);
            AuthorSegmentId.Set(-1L);
            AvatarContext.Set(null);
            AuthorName.SetLocalizedValue("itemRenderer-chatFormItem-administrator");
            Time.Set(Localizer.GetLocalTimeString(message.Time));
            // Prefers the chat model's text for the administrative payload, then falls back to the
            // raw message text, and finally to an empty string.
            var administrativeMessage = Core.Model.AppModel.Chat.GetAdministrativeMessage(message.AdministrativeMessage) ?? message.Text;
            Message.Set(administrativeMessage ?? string.Empty);
            ShowClanShortName.Set(false);
        }

        public void OnClick()
        {
            IsShowCopyIndicator.Set(false);

            // Administrator lines and the user's own lines do not raise the click callback. The
            // copy indicator is hidden either way.
            if (Color.Value == (int)MessageColor.Administrative || AuthorId == Core.Model.AppModel.UserId)
                return;

            if (OnClickEvent != null)
            {
                OnClickEvent(AuthorId, AuthorName);
            }
        }

        public void CopyToClipboard()
        {
            IsShowCopyIndicator.Set(false);
            // Builds one line as time, then author in brackets, then text, e.g. "12:05 [Name]:
            // hello", and passes a localized confirmation alongside it.
            ClipboardManager.CopyToClipboard(
                $"{Time.Value} [{AuthorName.Value}]: {Message.Value}",
                Localizer.Instance.Localize("common-copiedToClipboard"));
        }

        public void ShowCopyIndicator()
        {
            IsShowCopyIndicator.Set(true);
        }

        public void HideCopyIndicator()
        {
            IsShowCopyIndicator.Set(false);
        }

        public void MarkAsRead()
        {
            // The row is marked read locally first. The model is told only when a message has been
            // set.
            IsRead.Set(true);
            if (_state.Message != null)
                Core.Model.AppModel.Chat.ReadMessage(_state.Message);
        }
    }
}
