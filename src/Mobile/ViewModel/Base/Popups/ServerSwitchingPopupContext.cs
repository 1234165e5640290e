/*
 * Shows a popup that offers a move to another game cluster. Set copies the given cluster, note and
 * account-link flags into bindable properties. Click asks the login manager to restart with that
 * cluster's Id and then closes the popup.
 */
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Core.Model.Common.Settings;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class ServerSwitchingPopupContext: PopupContext<ServerSwitchingPopupContext.State>
    {
        public class State
        {
           public UserNote Note;
           public GameCluster ServerInfo;
           public bool UserHasFacebook;
           public bool UserHasBraredexId;
        }

        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
        public readonly BoolProperty UserHasFacebook = new BoolProperty();
		public readonly BoolProperty UserHasBraredexId = new BoolProperty();

        protected override void Set()
        {
            // With no cluster there is nothing to show or switch to; Click applies the same guard.
            if (CurrentState.ServerInfo == null)
                return;
            ServerInfo.Set(CurrentState.ServerInfo, CurrentState.Note);
            UserHasFacebook.Set(CurrentState.UserHasFacebook);
            UserHasBraredexId.Set(CurrentState.UserHasBraredexId);
        }

        public void Click()
        {
            if (CurrentState.ServerInfo == null)
                return;
            // The restart is requested before the popup closes, using the cluster's Id as the
            // login parameter.
            AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.Cluster(CurrentState.ServerInfo.Id));
            OnClose();
        }

		public void OnClose()
		{
		    Close(false);
        }
    }
}
