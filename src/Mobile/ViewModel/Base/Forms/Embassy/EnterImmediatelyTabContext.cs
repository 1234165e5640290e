/*
 * Runs the embassy tab that lists pending alliance invitations followed by recommended alliances,
 * loaded from the server in pages of 50. LoadAlliances resets the paging state, fills invitations
 * from the user model and requests the first page. While the tab is enabled, each change of
 * LastScrollPosition requests the next page. Once any join starts, DisableListItemButtons locks
 * the join-random button and every row's join button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Notifications;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public class EnterImmediatelyTabContext : SimpleContext
    {
        /// <summary>
        /// Page size sent with each request and also used to detect the final page.
        /// </summary>
        private const int ItemsCount = 50;
        private bool _headerSet;
        /// <summary>
        /// Offset of the next page; it advances by ItemsCount after each successful response,
        /// whatever that response's length.
        /// </summary>
        private int _moveFrom;
        private int _oldCollectionCount;
        /// <summary>
        /// Raw items received across pages, counted before filtering, and used for the last-page
        /// check.
        /// </summary>
        private int _receivedCount;
        /// <summary>
        /// Filled by LoadInvites, so LoadInvites must run before the first request.
        /// </summary>
        private int _userLevel;

        public readonly Collection<AllianceListItemContext> Alliances = new Collection<AllianceListItemContext>();
        public readonly IntProperty LastScrollPosition = new IntProperty();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly BoolProperty ShowButton = new BoolProperty();
        public readonly BoolProperty LockJoinRandomButton = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty();
        public readonly BoolProperty ResetVloc = new BoolProperty();

        public event Action OnJoinInited;

        protected override void OnEnabled()
        {
            // Scrolling drives paging only while the tab is enabled; OnDisabled unsubscribes and
            // resets the position to 0.
            LastScrollPosition.OnChange += LoadAlliancesImpl;
        }

        protected override void OnDisabled()
        {
            LastScrollPosition.OnChange -= LoadAlliancesImpl;
            LastScrollPosition.Set(0);
        }

        public void LoadAlliances()
        {
            // Order matters here. Flags and the list are cleared first, and invitations are added
            // next so they head the list. Only then is the first page requested, using the level
            // LoadInvites stored.
            ResetFlags();
            Alliances.Set(null);
            LoadInvites();
            LoadAlliancesImpl();
        }

        private void LoadAlliancesImpl()
        {
            // On the first load the position is 0, so the request always goes out. After
            // scrolling, a short page ends paging: 100 received continues, but 73 stops, since 73
            // is not a multiple of 50.
            if (LastScrollPosition.Value > 0 && _receivedCount%ItemsCount != 0)
                return;

            new FindAppropriateAlliancesCmd(_userLevel, LanguageHelper.GetLanguage(AppModel.GetCurrentCulture().Name), _moveFrom, ItemsCount)
                .IfOk(cmd =>
                {
                    var xmd = (FindAppropriateAlliancesCmd)cmd;
                    if (xmd == null || xmd.Response.Dto == null || xmd.Response.Dto.AllianceSearchItems == null)
                        return;
                    using (var user = AppModel.ReadUser())
                    {
                        // Search results with no entry in AppModel.AllianceNotes are dropped.
                        Alliances.AddRange(xmd.Response.Dto.AllianceSearchItems
                            .Where(i => i != null && AppModel.AllianceNotes.Contains(i.AllianceId))
                            .Select(i =>
                            {
                                var item = new AllianceListItemContext();
                                item.Set(user, i.AllianceId);
                                // Starting a join from any row raises OnJoinInited and locks all
                                // join buttons.
                                item.AllianceNote.OnJoinCmdInited += () =>
                                {
                                    if (OnJoinInited != null)
                                        OnJoinInited();

                                    DisableListItemButtons();
                                };
                                return item;
                            }));

                        _moveFrom += ItemsCount;
                        // Example: the first page of 50 only records the count. When the next page
                        // brings the list to 100, SelectedIndex becomes 48, so the selection stays
                        // near where the earlier page ended.
                        if (_oldCollectionCount != 0 && Alliances.Count != _oldCollectionCount)
                            SelectedIndex.Set(_oldCollectionCount - 2);

                        _oldCollectionCount = Alliances.Count;
                        // The join-random button shows only when the list is non-empty and the
                        // player's level is at least the alliance minimum.
                        ShowButton.Set(Alliances.Count != 0 && user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel);

                        // Rows added while a join is already running are locked as well.
                        if (AlliancesTabContext.JoinAllianceInProgress)
                            DisableListItemButtons();
                    }

                    // The recommended header goes on the first non-invitation row, once per reset.
                    // If a page holds none, the next page tries again.
                    if (!_headerSet)
                    {
                        if (Alliances.Count<AllianceListItemContext>(a => !(bool)a.IsInvitation) != 0)
                        {
                            Alliances.First<AllianceListItemContext>(a => !(bool)a.IsInvitation)
                                .SetHeader(Localizer.Instance.Localize("forms-embassyForm-recommendedGroupHeader"));
                            _headerSet = true;
                        }
                    }

                    // Every returned item is counted, filtered or not, so the last-page test
                    // compares against the page size that was requested.
                    _receivedCount += xmd.Response.Dto.AllianceSearchItems.Count;

                    ShowOverlay.Set(false);
                })
                .IfStarting(s => ShowOverlay.Set(true))
                .IfFinished(s => ShowOverlay.Set(false))
                .Execute();
        }

        private void LoadInvites()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _userLevel = user.Experience.Level;
                var items = new List<AllianceListItemContext>();
                // Each row gets its position i as its item index, which RemoveItem later matches
                // against.
                for (int i = 0; i < user.Alliance.UserAllianceInvitations.Count; i++)
                {
                    var inv = user.Alliance.UserAllianceInvitations.ElementAt(i);
                    var citem = new AllianceListItemContext();
                    citem.SetIvitation(user, inv, i, true);
                    citem.OnRemoveInvitationClick += RemoveInvitation;
                    items.Add(citem);
                }

                Alliances.AddRange(items);
                // The list is cleared before every call to this method, so the first item here is
                // an invitation.
                if (Alliances.Count != 0)
                    Alliances.First<AllianceListItemContext>().SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
            }
        }

        private void RemoveInvitation(int id, UserAllianceInvitation invitation)
        {
            // Removal is optimistic: the row is removed when the command starts. On cancel or
            // error, the whole list is rebuilt from the user model and the first page.
            new DeclineAllianceInvitationCmd(invitation)
                .IfCancelledOrError(cmd =>
                {
                    ResetFlags();
                    Alliances.Set(null);
                    LoadInvites();
                    LoadAlliancesImpl();
                })
                .IfStarting(cmd =>
                {
                    RemoveItem(id);
                })
                .Execute();
        }

        /// <summary>
        /// Item indices are not renumbered after a removal, so the id still identifies the same
        /// invitation.
        /// </summary>
        private void RemoveItem(int id)
        {
            int removedIndex = -1;
            int i;
            for (i = 0; i < Alliances.Count; i++)
            {
                if (Alliances[i].ItemIndex.Value == id &&
                    (bool)Alliances[i].IsInvitation)
                {
                    Alliances.Remove(i);
                    removedIndex = i;
                    break;
                }
            }

            // Only removing the first row, which carries the invitations header, requires the
            // header to move. A missing id leaves -1 and also returns here.
            if (removedIndex != 0)
                return;

            // The next remaining invitation, if there is one, takes over the header.
            var newheader = Alliances.FirstOrDefault<AllianceListItemContext>(a => (bool)a.IsInvitation);
            if (newheader == null)
                return;
            newheader.ShowHeader.Set(true);
            newheader.SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
        }

        private void ResetFlags()
        {
            _headerSet = false;
            _receivedCount = 0;
            _oldCollectionCount = 0;
            _moveFrom = 0;
            SelectedIndex.Set(0);
            LockJoinRandomButton.Set(false);
            // Flipping the value makes every reset a change that bindings can react to.
            ResetVloc.Set(!ResetVloc.Value);
        }
        
        public void OnEnterRandomAlliance()
        {
            bool check;
            using (var user = AppModel.ReadUser())
            {
                // Players under level 5 get a message box, and no command is sent.
                check = user.Experience.Level < 5;
            }

            if (check)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Alliance_IncorrectLevelToJoinAcademy"),
                                                   DialogResult.Ok,
                                                   true,
                                                   null, null, null, false, ButtonColor.Red);
            }
            else
            {
                new AllianceJoinRandomAcademyCmd()
                    .IfStarting(cmd =>
                    {
                        // On start the button is hidden, listeners are told, all join buttons are
                        // locked and a progress message is shown.
                        ShowButton.Set(false);
                        if (OnJoinInited != null)
                            OnJoinInited();

                        DisableListItemButtons();

                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassyForm-searchingForAcademyInProgress"),
                                                            DialogResult.Ok,
                                                            true,
                                                            null, null, null, false, ButtonColor.Red);
                    })
                    .IfOk(cmd => AppModel.Advertising.Report(Core.Model.Common.Advertising.Enum.EAdvertisingEvent.JoinOrCreateAlliance))
                    .IfError(cmd =>
                    {
                        // On error the lock set by DisableListItemButtons is lifted and the button
                        // is shown again; the row buttons stay locked.
                        LockJoinRandomButton.Set(false);
                        ShowButton.Set(true);
                    })
                    .Execute();
            }
        }

        private void DisableListItemButtons()
        {
            // Locks the join-random button and each row's academy join button.
            LockJoinRandomButton.Set(true);
            foreach (var alliance in Alliances)
            {
                alliance.LockActionButton(Mobile.ViewModel.Base.Controls.AllianceNoteContext.ButtonType.JoinAcademy);
            }
        }
    }
}
