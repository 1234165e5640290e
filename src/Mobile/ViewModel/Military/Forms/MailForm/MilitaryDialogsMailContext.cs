/*
 * Mail tab with two categories, letters and black list, whose dialog and black-list rows are
 * rebuilt in Refresh from the user's messages. Enabling runs a GetConversationsCmd and marks the
 * context dirty when it succeeds, and changes to the messages also refresh it through the
 * subscription. An edit-mode flag is kept here and pushed to every dialog row whenever it toggles
 * or the rows are rebuilt; it is cleared on enable, on tab change and before removing all dialogs.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.MailFriends;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.MailBlackList;

namespace Assets.Mobile.ViewModel.Military.Forms.MailForm
{
	using Assets.Core.Model.Gameplay.Messages.Data;
	using Assets.Core.ViewModel;

	public class MilitaryDialogsMailContext : MultiTabContext<MilitaryDialogsMailContext.Categories>, IMailTabItem
    {
        public enum Categories
        {
            Letters,
            BlackList,
        }

        public readonly ContextList<MilitaryDialogsListItem> Dialogs = new ContextList<MilitaryDialogsListItem>();
        public readonly ContextList<BlackListItemContext> BlackList = new ContextList<BlackListItemContext>();
        public readonly BoolProperty MessagesEditMode = new BoolProperty();
        /// <summary>
        /// Counts only the dialogs, not the black-list entries.
        /// </summary>
        public int ItemsCount { get { return Dialogs.Count; } }

        public MilitaryDialogsMailContext()
            : base(
                new GroupLink(Categories.Letters),
                new GroupLink(Categories.BlackList))
        { }

        protected override void OnEnabled()
        {
            MessagesEditMode.Set(false);

            // Added here and removed in OnDisabled, so each enable must be matched by a disable or
            // the handler runs more than once per change.
            TabIndex.OnChange += OnTabIndexChange;
            var cmd = new GetConversationsCmd();
            // Only a successful command marks the context dirty and so leads to a fresh Refresh.
            cmd.IfOk(cmd1 =>
                {
                    MarkAsDirty();
                })
                .Execute();
        }



        protected override void OnDisabled()
        {
            TabIndex.OnChange -= OnTabIndexChange;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Each black-list row gets MarkAsDirty as its callback, letting the row request a
            // rebuild of this context.
            BlackList.Set(user.Messages.BlackList.Select(userId =>
            {
                var @params = new BlackListItemContext.Params();
                @params.UserId = userId;
                @params.Callback = MarkAsDirty;
                return @params;
            }));

            OnRefreshUpdateDialogs(user);
        }

        public void ReadAll()
        {
        }

        public void RemoveAllReports()
        {
            // Asks for confirmation first; only Yes leaves edit mode and removes each dialog, each
            // one under its own edit guard.
            AppViewModel.Dialogs.OpenMessageBox(
                   Localizer.Instance.Localize("forms-MailClient-AreYouSureAboutRemoveAll"),
                   DialogResult.Yes | DialogResult.No,
                   callback:
                       result =>
                       {
                           if (result != DialogResult.Yes)
                               return;

                           MessagesEditMode.Set(false);
                           foreach (var dialog in Dialogs)
                           {
                               dialog.RemoveDialog();
                           }
                       },
                   buttonColor: ButtonColor.Red);
        }

        public void UpdateEditMode()
        {
            // Toggles, then pushes the new value to the existing rows.
            MessagesEditMode.Set(!MessagesEditMode.Value);
            UpdateDialogsItemList();
        }

        public void WriteMessage()
        {
            var filter = new MailFriendsContext.State();
            filter.FilterType = MailFriendsContext.FriendsFilterType.All;
            AppViewModel.Forms.Open(FormType.MailFriendsForm, filter);
        }

        #region Refresh: Dialogs

        private void OnRefreshUpdateDialogs(UserReadGuard user)
        {
            Dialogs.Set(MailHelper.GetDialogs(user));
            // Freshly built rows take the current edit mode instead of keeping their own default.
            UpdateDialogsItemList();
        }

        private void UpdateDialogsItemList()
        {
            foreach (var dialog in Dialogs)
            {
                dialog.UpdateEditMode(MessagesEditMode.Value);
            }
        }

        #endregion

        private void OnTabIndexChange()
        {
            // Switching tabs rebuilds the lists and always leaves edit mode.
            MarkAsDirty();
            MessagesEditMode.Set(false);
        }
    }
}
