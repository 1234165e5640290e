/*
 * Drives a popup that creates or edits one alliance chat room: its name and which member ranks may
 * use it. Set reads the user's alliance chat rooms. If the room in State has no stored data, the
 * popup is in create mode and uses default names and the _defaultRanks table; otherwise it shows
 * the stored room. OnCreateClick, which saving also uses, validates the name and sends
 * SetAllianceChatRoomCmd with the selected ranks plus Leader, while OnDeleteClick sends
 * RemoveAllianceChatRoomCmd. Both close the popup when the command finishes, and ClosePopup then
 * passes the room to State.OnClose.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Core.Model.Common.ProfanityFilter;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class AllianceChatSettingsContext : PopupContext<AllianceChatSettingsContext.State>
    {
        /// <summary>
        /// Room identifies the chat being edited. OnClose, if set, receives that room after each
        /// close, including the closes that follow create, save and delete.
        /// </summary>
        public class State
        {
            public AllianceChatRoomId Room;
            public Action<AllianceChatRoomId> OnClose;
        }

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty ChatName = new StringProperty();
        public readonly ContextList<RankListItemContext> Ranks = new ContextList<RankListItemContext>();
        public readonly BoolProperty IsNewChat = new BoolProperty();
        public readonly BoolProperty IsCancellable = new BoolProperty(true);

        /// <summary>
        /// Preselected ranks for a room that has no stored data yet, keyed by room id. A room shown
        /// without data needs an entry here, because Set indexes this dictionary directly.
        /// </summary>
        private readonly Dictionary<int /* room id */, List<int /* rank id */>> _defaultRanks = new Dictionary<int, List<int>>
        { 
            { (int) AllianceChatRoomId.Main,    new List<int> { (int) AllianceMemberRankId.Deputy, (int) AllianceMemberRankId.Procurator, (int) AllianceMemberRankId.Elite, (int) AllianceMemberRankId.Diplomat, (int) AllianceMemberRankId.Attacker, (int) AllianceMemberRankId.Intelligence, (int) AllianceMemberRankId.Defender, (int) AllianceMemberRankId.Staff, (int) AllianceMemberRankId.Recruit } },
            { (int) AllianceChatRoomId.Trusted, new List<int> { (int) AllianceMemberRankId.Deputy, (int) AllianceMemberRankId.Procurator } }
        };

        public AllianceChatSettingsContext()
        {
        }

        protected override void Set()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                AllianceChatRoomData roomData = null;

                // Rooms may be null. In that case roomData stays null and the popup opens in
                // create mode.
                if (user.Alliance.Chat.Rooms != null)
                {
                    user.Alliance.Chat.Rooms.TryGetValue((int)CurrentState.Room, out roomData);
                }

                IsNewChat.Set(roomData == null);
                Title.SetLocalizedValue(IsNewChat.Value ? "popup-chatSettings-createChatTitle" : "popup-chatSettings-changeChatTitle");
                // In create mode, Main gets the main-chat default name and every other room id
                // gets the trusted-chat default.
                ChatName.Set(roomData != null ? roomData.Name : Localizer.Instance.Localize(CurrentState.Room != AllianceChatRoomId.Main ? "popup-chatSettings-defaultTrustedChatName" : "popup-chatSettings-defaultMainChatName"));

                var rankParams = new List<RankListItemContext.Params>();
                // All values of the rank enum, in declaration order, form the candidate list.
                var ranks = ((AllianceMemberRankId[])Enum.GetValues(typeof (AllianceMemberRankId))).Cast<AllianceMemberRankId>().ToList();
                for (var i = 0; i < ranks.Count; ++i)
                {
                    // Leader and Invited are never offered as checkboxes. Leader is appended in
                    // OnCreateClick regardless of the selection.
                    if (ranks[i] == AllianceMemberRankId.Leader ||
                        ranks[i] == AllianceMemberRankId.Invited)
                        continue;

                    // Index is the position in the full enum list, so it skips the positions of
                    // the excluded ranks instead of counting from 0 without gaps.
                    rankParams.Add(new RankListItemContext.Params()
                               {
                                   Index = i,
                                   Rank = ranks[i],
                                   IsSelected = roomData != null 
                                   ? roomData.AllowedRanks.Contains((int) ranks[i])
                                   : _defaultRanks[(int)CurrentState.Room].Contains((int) ranks[i])
                               });
                }
                Ranks.Set(rankParams);
            }
        }

        public override void ClosePopup()
        {
            base.ClosePopup();

            if (CurrentState.OnClose != null)
            {
                CurrentState.OnClose(CurrentState.Room);
            }
        }

        public void OnCreateClick()
        {
            // A name that fails the profanity check shows a message box and returns before any
            // command is sent.
            if (!ProfanityManager.CheckChatName(ChatName))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-allianceChatSettings-badWords"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                return;
            }
            // A reserved name, or a name already used by another room, is rejected the same way.
            if (IsNameExists(ChatName, CurrentState.Room))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-allianceChatSettings-nameAlreadyExists"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                return;
            }
            var ranksSelected = Ranks.List
                .Where(context => context.IsSelected)
                .Select(context => context.Rank)
                .ToList();
            // Leader is always included, so the leader keeps access whatever the checkboxes say.
            ranksSelected.Add(AllianceMemberRankId.Leader);

            var cmd = new SetAllianceChatRoomCmd(CurrentState.Room, ChatName, ranksSelected);
            // ClosePopup is wired to IfFinished, so the popup closes, and OnClose fires, once the
            // command finishes.
            cmd.IfFinished(cmd1 => ClosePopup()).Execute();
        }

        public void OnSaveClick()
        {
            // Saving shares validation and the SetAllianceChatRoomCmd path with creating.
            OnCreateClick();
        }

        public void OnDeleteClick()
        {
            var cmd = new RemoveAllianceChatRoomCmd(CurrentState.Room);
            cmd.IfFinished(cmd1 => ClosePopup()).Execute();
        }

        /// <summary>
        /// Returns true if the name equals one of the localized reserved tab names or another
        /// room's name. string.Equals compares ordinally and case-sensitively, so names differing
        /// only in case pass.
        /// </summary>
        private static bool IsNameExists(string name, AllianceChatRoomId room)
        {
            // A null name is never reported as taken.
            if (name == null) return false;
            
            // check for reserved names
            if (name.Equals(Localizer.Instance.Localize("forms-chat-alliance-main")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-globalTabName")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-regionalTabName")) ||
                name.Equals(Localizer.Instance.Localize("forms-chatForm-allianceTabName")))
                return true;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Rooms with null data are skipped. The room being edited is excluded, so keeping
                // its own name is allowed.
                if (user.Alliance.Chat.Rooms != null && user.Alliance.Chat.Rooms.Any(pair => pair.Value != null && pair.Key != (int) room && pair.Value.Name.Equals(name)))
                    return true;
            }

            return false;
        }
    }
}
