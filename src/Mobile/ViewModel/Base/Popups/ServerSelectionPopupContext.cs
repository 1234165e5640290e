/*
 * Runs a popup that lists game clusters so the player can pick one. Set picks the title and
 * description by view state, raises the loading flag and runs GetClustersInfoCmd. On success
 * StartGetNotesCmd sorts the clusters by Id and pairs each with a user: a guest for a new game, or
 * this device's existing user when continuing, skipping clusters that have none. It can also
 * preselect the preferred server. Item clicks set the shared _selectedCluster and refresh every
 * item's flag. OnOk hands the selection to the caller's callback, while OnCancel and command
 * errors close the popup and fall back to the caller's cancel action or the authorization popup.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Settings;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class ServerSelectionPopupContext: PopupContext<ServerSelectionPopupContext.State>
    {
        public enum ViewState
        {
            NewGame,
            Countinue,
            ContinueFromDeeplink
        }
        /// <summary>
        /// Filled in by the caller when opening the popup; ViewState picks the texts and which user
        /// goes with each cluster, and a PreferredServerId matching a cluster Id preselects that
        /// cluster.
        /// </summary>
        public class State
        {
            public ViewState ViewState;
            public Action<GameCluster> OnClusterSelect;
            public Action OnCancel;
            public int? PreferredServerId;
        }

        public readonly StringProperty TitleText = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly BoolProperty IsClustersInfoLoading = new BoolProperty();
        public readonly ContextList<ServerSelectionItemContext> Servers = new ContextList<ServerSelectionItemContext>();

        /// <summary>
        /// Stays null until an item is clicked or the preferred server is found; it is compared by
        /// reference against each item's cluster.
        /// </summary>
        private GameCluster _selectedCluster;

        public ServerSelectionPopupContext()
        {
        }

        protected override void Set()
        {
            // Without state there are no callbacks or view state, so nothing is loaded.
            if (CurrentState == null)
                return;
            switch (CurrentState.ViewState)
            {
                case ViewState.NewGame:
                    TitleText.SetLocalizedValue("forms-serverSelectionPopup-newGame_title");
                    DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-newGame_desc");
                    break;
                case ViewState.Countinue:
                    TitleText.SetLocalizedValue("forms-serverSelectionPopup-continue_title");
                    DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-continue_desc");
                    break;
                case ViewState.ContinueFromDeeplink:
                    TitleText.SetLocalizedValue("forms-serverSelectionPopup-continue_title");
                    DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-preferred_desc");
                    break;
            }

            // The loading flag is cleared in SetSegmentsInfo once the item list has been built.
            IsClustersInfoLoading.Set(true);
            // Success builds the list; failure goes to OnCommandError with the command's tag and
            // fault.
            new GetClustersInfoCmd(false)
                .IfOk(StartGetNotesCmd)
                .IfError((WrapperCmd<Assets.Core.Model.Network.GameServer.Void, Assets.Core.Model.Network.GameServer.Void> cmd) => OnCommandError(cmd.Tag, cmd.FaultDto))
                .Execute();
        }

        private void OnItemChangeSelection(ServerSelectionItemContext item)
        {
            _selectedCluster = item.ClusterInfo.ServerInfo;
            UpdateSelection();
        }

        public void OnOk()
        {
            if (_selectedCluster == null)
            {
                // Ok with nothing selected only shows a localized message box, and the popup stays
                // open.
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-serverSelectionPopup-selectServerError"));
                return;
            }
            // The popup is not closed here; the caller's callback receives the chosen cluster.
            if (CurrentState.OnClusterSelect != null)
                CurrentState.OnClusterSelect(_selectedCluster);
        }

        public void OnCancel()
        {
            // The popup closes first; then the caller's cancel action runs, or the authorization
            // popup opens if there is none.
            ClosePopup();
            if (CurrentState.OnCancel != null)
                CurrentState.OnCancel();
            else
                AppViewModel.Popups.Open(PopupType.AuthorizationPopup);
        }

        private void UpdateSelection()
        {
            // With no selection, no item's flag is touched.
            if (_selectedCluster == null)
                return;
            foreach (var server in Servers)
                server.SetIsSelected(ReferenceEquals(server.ClusterInfo.ServerInfo, _selectedCluster));
        }

        private void StartGetNotesCmd()
        {
            // A null cluster list ends the handler without building any items.
            var clusters = AppModel.Auth.GetClusters();
            if (clusters == null)
                return;
            var serversInfo = new System.Collections.Generic.List<ServerSelectionItemContext.Params>();
            // Orders the clusters by ascending Id, so Ids 3, 1, 2 are listed as 1, 2, 3.
            clusters.Sort((r, l) => r.Id.CompareTo(l.Id));
            foreach (var cluster in clusters)
            {
                DeviceUser user = null;
                // A new game pairs every cluster with its guest user; both continue modes list
                // only clusters where this device already has a user.
                switch (CurrentState.ViewState)
                {
                    case ViewState.NewGame:
                        user = AppModel.Auth.GetGuest(cluster.Id);
                        break;
                    case ViewState.Countinue:
					case ViewState.ContinueFromDeeplink:
                        user = AppModel.Auth.GetDeviceUser(cluster.Id);
                        if (user == null)
                            continue;
                        break;
                }
				serversInfo.Add(new ServerSelectionItemContext.Params() { ServerInfo = cluster, DeviceUser = user });
                // When the Id matches the preferred server, that cluster is preselected; otherwise
                // any earlier selection is kept.
                if (CurrentState.PreferredServerId != null && cluster.Id == CurrentState.PreferredServerId && CurrentState.PreferredServerId != null)
                    _selectedCluster = cluster;
            }
            // Items must exist before UpdateSelection, because it walks Servers to set the flags.
            SetSegmentsInfo(serversInfo);
            UpdateSelection();
        }

        private void SetSegmentsInfo(System.Collections.Generic.IEnumerable<ServerSelectionItemContext.Params> servers)
        {
            IsClustersInfoLoading.Set(false);
            Servers.GetSetter(servers)
                .Set<ServerSelectionItemContext>(
                    () =>
                        {
                            // Each created item is subscribed to OnItemChangeSelection, so a click
                            // in any row updates the shared selection.
                            var item = new ServerSelectionItemContext();
                            item.OnSelection += OnItemChangeSelection;
                            return item;
                        });
        }

        private void OnCommandError(string tag, Assets.Core.Model.Network.GameServer.Dto.FaultDto faultDto)
        {
            // Failures are raised as a global auth error event with an Ok button, and the error
            // model for the Auth source picks the message and whether a native popup is used.
            var evt = new GlobalEventAuthCmdError();
            evt.Tag = tag;
            evt.FaultDto = faultDto;
            evt.Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.Auth);
            evt.NativePopup = AppModel.Errors.NeedNativePopup(faultDto, ErrorSource.Auth);
            evt.Buttons = ErrorDialogResult.Ok;
            // Once the dialog result is processed, OnCancel closes this popup and falls back the
            // same way a manual cancel does.
            evt.ResultProcessingAction = r => OnCancel();
            StaticEvent.DispatchEnqueue(evt);
        }
    }
}
