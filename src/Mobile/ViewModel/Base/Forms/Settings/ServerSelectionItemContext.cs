/*
 * Represents one row of the server selection list. Set marks whether the row's cluster is the
 * current one, picks the button text and shows the server details without a user. If the cluster
 * has a device user, Set then fetches that user's note from the cluster and updates the row, with
 * IsInLoading and IsLoadingFailed tracking the request. OnClick hands the row to the OnSelection
 * callback. SwithToServer opens the switching popup with the cached cluster, note and credential
 * flags.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class ServerSelectionItemContext : SimpleContext, ISettableContext<ServerSelectionItemContext.Params>
    {
        /// <summary>
        /// This is assigned by the owner of the row, and OnClick does nothing while it is null.
        /// </summary>
        public Action<ServerSelectionItemContext> OnSelection;

        /// <summary>
        /// _userNote stays null until a note fetch succeeds, so SwithToServer can pass a null note.
        /// </summary>
        UserNote _userNote;
        GameCluster _serverInfo;

        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsCurrentServer = new BoolProperty();
        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
        public readonly BoolProperty IsInLoading = new BoolProperty();
        public readonly BoolProperty IsLoadingFailed = new BoolProperty();

        public readonly BoolProperty UserHasFacebook = new BoolProperty();
        public readonly BoolProperty UserHasBraredexId = new BoolProperty();
        public readonly BoolProperty UserHasViber = new BoolProperty();

        public readonly StringProperty ButtonText = new StringProperty();

		#region Settables
        public Params ClusterInfo { get; private set; }

        public class Params
        {
            public GameCluster ServerInfo;
            public DeviceUser DeviceUser;
        }

        public void Set(Params data)
        {
            _serverInfo = data.ServerInfo;

            var currentCluster = AppModel.Settings.GameServer.Cluster;
            // When no cluster is selected, -1 is used as the id to compare against.
            var currentClusterId = currentCluster == null ? -1 : currentCluster.Id;

            var isCurrent = data.ServerInfo.Id == currentClusterId;

            IsCurrentServer.Set(isCurrent);
            ButtonText.SetLocalizedValue(!isCurrent ? "forms-settings-serverSelection-button-switchToServer" : "forms-settings-serverSelection-button-currentServer");
            // The server data is shown at once without a note, which also clears any player data
            // from a previous Set while the fetch runs.
            ServerInfo.Set(data.ServerInfo, null);
            ClusterInfo = data;

            if (data.DeviceUser != null)
            {
                UserHasFacebook.Set(data.DeviceUser.FacebookCredentials != null);
                UserHasBraredexId.Set(data.DeviceUser.GlobalCredentials != null);

                // UserHasViber is updated only when Viber is available; otherwise it keeps its
                // previous value.
                if (AppViewModel.Viber.IsAvailable)
                {
                    UserHasViber.Set(data.DeviceUser.ViberCredentials != null);
                }
            }
            else
            {
                // With no device user on this cluster, no request is made and both loading flags
                // are cleared.
                IsInLoading.Set(false);
                IsLoadingFailed.Set(false);
                return;
            }

            // The same social id is used both in the request and to pick the matching note from
            // the response.
            var socialId = AuthManager.CreateSocialId(data.DeviceUser.Credentials.Id);

            var getNoteCmd = new UserGetNotesCmd(new[] { socialId }, isCurrent);
            // The command targets this row's cluster rather than the current one. With error
            // popups disabled, failures reach the row only through OnError.
            getNoteCmd.SetCluster(data.ServerInfo).IgnoreSession().DisableErrorPopup()
                .IfStarting(() =>
                {
                    IsInLoading.Set(true);
                    IsLoadingFailed.Set(false);
                })
                .IfFinished(() =>
                {
                    IsInLoading.Set(false);
                })
                .IfOk((IGameCmd cmd) =>
                {
                    var response = (UserGetNotesCmd)cmd;
                    var dto = response.Response.Dto;

                    // A missing DTO or a missing notes list is treated as a failure.
                    if (dto == null || dto.Notes == null)
                    {
                        OnError();
                        return;
                    }

                    _userNote = dto.Notes.Find(n => n.SocialId == socialId);

                    // A response without a note for this social id is also treated as a failure,
                    // and the row keeps showing the server without a user.
                    if (_userNote == null)
                    {
                        OnError();
                        return;
                    }

                    ServerInfo.Set(data.ServerInfo, _userNote);
                })
                .IfError(OnError)
                .Execute();
        }

        void OnError()
        {
            IsLoadingFailed.Set(true);
        }

        public void SwithToServer()
        {
            // This does nothing until Set has stored a cluster.
            if (_serverInfo == null) return;

            AppViewModel.Popups.Open(PopupType.ServerSwitchingPopup,
                new ServerSwitchingPopupContext.State
                {
                    Note = _userNote,
                    ServerInfo = _serverInfo,
                    UserHasFacebook = UserHasFacebook,
                    UserHasBraredexId = UserHasBraredexId,
                });
        }

        public void SetIsSelected(bool selected)
        {
            IsSelected.Set(selected);
        }
        #endregion

        public void OnClick()
        {
            if (OnSelection != null)
            {
                OnSelection(this);
            }
        }
	}
}
