/*
 * Drives a popup that asks the user to confirm linking a Facebook or Viber account, chosen by
 * CurrentState.Type. Set fills the title, the confirmation text and the user note, and fetches the
 * note from the server when neither the state nor the local store has one. OnConnect links the
 * known social id to the current account, or requests a login restart with that provider when no
 * id is known. The _needLogout flag is reset on each enable and makes disabling the popup log out
 * of the provider; only a successful link or a restart request clears it.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Common.SocialInteraction.Viber.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using AccountType = Assets.Core.ViewModel.Common.Contextes.States.AccountType;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;


namespace Assets.Mobile.ViewModel.Base.Popups
{
  public class ConfirmAccountPopupContext : PopupContext<ConfirmAccountPopupContextState>
  {
    public readonly UserNoteContext UserNote = new UserNoteContext();
    public readonly StringProperty PopupTitle = new StringProperty();
    public readonly StringProperty ConfirmationText = new StringProperty();
    private bool _needLogout = true;

    public ConfirmAccountPopupContext()
    {
    }

    protected override void Set()
    {
      int? clusterId = AppModel.Auth.GetCurrentClusterId();
      // A note carried in the state takes precedence over the locally stored note looked up by
      // SocialUserId.
      UserNote userNote = CurrentState.UserNote ?? AppModel.UserNotes.GetBySocialId(CurrentState.SocialUserId);

      // Any type other than Facebook or Viber leaves the title and confirmation text unchanged.
      switch (CurrentState.Type)
      {
        case AccountType.Facebook:
          PopupTitle.SetLocalizedValue("popups-FBConnection-title");
          ConfirmationText.SetLocalizedValue("popups-FBConnection-confirmation");
          break;
        case AccountType.Viber:
          PopupTitle.SetLocalizedValue("popups-viberConnection-title");
          ConfirmationText.SetLocalizedValue("popups-viberConnection-confirmation");
          break;
      }

      if (userNote != null)
      {
        // A missing cluster id is passed on as 0.
        UserNote.SetStatic(userNote, clusterId ?? 0);
      }
      else
      {
        ICollection<string> userIds = new List<string> {CurrentState.SocialUserId};
        var getUserNote = new UserGetNotesCmd(userIds, true);
        getUserNote.IfOk(cmd =>
        {
          UserGetNotesCmd notesCmd = (UserGetNotesCmd) cmd;
          UserGetNotesCmd.Output dto = notesCmd.Response.Dto;
          UserNote foundNote = null;

          if (dto != null && dto.Notes != null)
          {
            // Picks the note whose SocialId matches the requested user; foundNote stays null when
            // the response has no notes.
            foundNote = dto.Notes.Find(n => n.SocialId == CurrentState.SocialUserId);
          }

          // Runs even when no note was found, so the note context is still set, with null.
          UserNote.SetStatic(foundNote, clusterId ?? 0);
        }).Execute();
      }
    }

    protected override void OnEnabled()
    {
      _needLogout = true;
    }

    protected override void OnDisabled()
    {
      if (_needLogout)
      {
        Logout();
      }
    }

    public void OnConnect()
    {
      if (CurrentState.KnownSocialId != null)
      {
        ConnectCurrentAccount();
      }
      else
      {
        // Cleared before the restart so that OnDisabled, running as the popup goes away, does not
        // log out of the provider the restart logs in with.
        _needLogout = false;
        var clusterId = AppModel.Auth.GetCurrentClusterId();
        // Explicit returns null for account types other than Facebook and Viber.
        AppViewModel<ILoginManager>.Impl.RequestRestart(Explicit(clusterId));
      }
    }

    public override void ClosePopup()
    {
      // An explicit close always logs out, whatever _needLogout holds.
      Logout();
      base.ClosePopup();
    }

    private void ConnectCurrentAccountToFacebook()
    {
      var cmd = new ConnectFacebookCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);

      cmd
      .IfOk(wrapperCmd =>
      {
        ConnectFacebookCmd connectFacebook = (ConnectFacebookCmd)wrapperCmd;
        // A null Error in the result means the server accepted the link.
        ConnectFacebookCmd.ConnectFbAccountError error = connectFacebook.ResultDto.Error;

        if (error == null)
        {
          _needLogout = false;

          var updateFacebook = new UpdateFacebookAccountCmd();
          // Started without any result handler; the success message opens right after.
          updateFacebook.Execute();

          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnected"), DialogResult.Ok);
        }
        else
        {
          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-facebookConnectError"), DialogResult.Ok);
          // A link refused by the server drops the Facebook login as well as showing the error.
          AppViewModel.Facebook.Logout();
        }
      })
      .IfError(wrapperCmd =>
      {
        // A failed command logs out without showing any message.
        AppViewModel.Facebook.Logout();
      })
      .IfFinished(wrapperCmd =>
      {
        // IfFinished closes the popup after both the success and the failure path.
        Close(false);
      })
      .Execute();
    }

    private void ConnectCurrentAccountToViber()
    {
      var cmd = new ConnectToViberCmd(CurrentState.KnownSocialId, CurrentState.AllowShowProfile);

      cmd
        .IfOk(wrapperCmd =>
        {
          ConnectToViberCmd connectToViberCmd = (ConnectToViberCmd)wrapperCmd;
          ConnectToViberCmd.ConnectViberAccountError error = connectToViberCmd.ResultDto.Error;

          if (error == null)
          {
            _needLogout = false;
            // Only a successful link raises the Viber logged-in event.
            AppViewModel.Viber.LoggedInEvent.Enqueue();
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnected"), DialogResult.Ok);
          }
          else
          {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-settings-profile-viberConnectError"), DialogResult.Ok);
            // A link refused by the server drops the Viber login as well as showing the error.
            AppViewModel.Viber.Logout();
          }
        })
        .IfError(wrapperCmd =>
        {
          AppViewModel.Viber.Logout();
        })
        .IfFinished(wrapperCmd =>
        {
          Close(false);
        })
        .Execute();
    }

    /// <summary>
    /// Account types other than Facebook and Viber log out of nothing.
    /// </summary>
    private void Logout()
    {
      switch (CurrentState.Type)
      {
        case AccountType.Facebook:
          AppViewModel.Facebook.Logout();
          break;
        case AccountType.Viber:
          AppViewModel.Viber.Logout();
          break;
      }
    }

    private LoginParams Explicit(int? clusterId)
    {
      switch (CurrentState.Type)
      {
        case AccountType.Facebook:
          return LoginParams.Facebook(clusterId);
        case AccountType.Viber:
          return LoginParams.Viber(clusterId);
        default:
          return null;
      }
    }

    /// <summary>
    /// Dispatches on the account type; other types do nothing, so the popup stays open.
    /// </summary>
    private void ConnectCurrentAccount()
    {
      switch (CurrentState.Type)
      {
        case AccountType.Facebook:
          ConnectCurrentAccountToFacebook();
          break;
        case AccountType.Viber:
          ConnectCurrentAccountToViber();
          break;
      }
    }
  }
}
