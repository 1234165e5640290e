/*
 * Shows another chat user's name and note, and lets the user write to them or open their profile.
 * It also works out whether the user may ban them in the room behind the current alliance tab, and
 * whether a ban there is still running. Ban and unban both check that permission again and close
 * the popup without waiting for the command.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Forms.Chat;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Opened by a click on another player's chat message: write to them, see their profile, and,
    /// for the alliance's chat moderators, ban them from the tab's alliance room or lift the ban.
    /// </summary>
    public class ChatUserContext : PopupContext<ChatUserContext.State>
    {
        public class State
        {
            public long UserId;
            public string UserName;
            public ChatTab Tab;
        }

        public readonly UserNoteContext User = new UserNoteContext();
        public readonly StringProperty UserName = new StringProperty();
        public readonly BoolProperty CanBan = new BoolProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        /// <summary>
        /// How long a ban lasts, as the moderator enters it.
        /// </summary>
        public readonly IntProperty BanHours = new IntProperty(1);

        protected override bool NullableState
        {
            get { return false; }
        }

        /// <summary>
        /// The tab's number indexes the chat context's table of alliance room ids.
        /// </summary>
        private AllianceChatRoomId Room
        {
            get { return (AllianceChatRoomId) ChatContext.AllianceChatTabRoomsIds[(int) CurrentState.Tab]; }
        }

        protected override void Set()
        {
            UserName.Set(CurrentState.UserName);
            User.Set(CurrentState.UserId);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Only alliance rooms are moderated, by the leader or a rank with the permission,
                // and only over the alliance's own members.
                var isAllianceTab = CurrentState.Tab == ChatTab.Alliance || CurrentState.Tab == ChatTab.AllianceMain || CurrentState.Tab == ChatTab.AllianceTrusted;
                // Every one of these must hold: an alliance tab, moderation enabled in the feature
                // settings, membership in an alliance, a rank with the chat moderator permission,
                // and the other user listed among the alliance's members.
                CanBan.Set(isAllianceTab && AppModel.Settings.Features.AllianceChatModerationEnabled && user.Alliance.HasAlliance
                           && user.Alliance.UserRankId != null && user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value, AlliancePermissionType.ChatModerator)
                           && user.Alliance.Membership.GetMember(CurrentState.UserId) != null);

                AllianceChatRoomData room;
                AllianceChatBannedMember member;
                // A ban counts only while its end lies after the server's current time, so an
                // expired entry shows as not banned. A missing room table, room or ban list also
                // means not banned.
                IsBanned.Set(user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.TryGetValue((int) Room, out room)
                             && room.BannedMembers != null && room.BannedMembers.TryGetValue(CurrentState.UserId, out member)
                             && member.BannedUntil > AppModel.ServerTime.UtcNow);
            }
        }

        public void OnWriteMessage()
        {
            // Each action closes this popup before opening the next view.
            ClosePopup();
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = CurrentState.UserId });
        }

        public void OnProfileClick()
        {
            ClosePopup();
            User.OnAvatarClick();
        }

        public void OnBanClick()
        {
            // A zero or negative hour count sends nothing. An entry of three hours becomes a
            // three-hour span for the command.
            if (!CanBan || BanHours.Value <= 0)
                return;

            new AllianceChatBanUserCmd(CurrentState.UserId, Room, TimeSpan.FromHours(BanHours.Value)).Execute();
            ClosePopup();
        }

        public void OnUnbanClick()
        {
            // Unbanning needs the same moderation right but no hour count.
            if (!CanBan)
                return;

            new AllianceChatUnbanUserCmd(CurrentState.UserId, Room).Execute();
            ClosePopup();
        }
    }
}
