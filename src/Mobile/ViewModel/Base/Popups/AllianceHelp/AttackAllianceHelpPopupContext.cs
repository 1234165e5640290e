/*
 * Popup that creates an attack help request against a sector owner, a tower or an alliance city.
 * Refresh caches the target id from the state, shows its avatar and allows creation only when a
 * target exists. Before sending, HasAnyAlerts checks the request limit, then permissions, then an
 * existing attack request on the same target, and the first match becomes the alert text. The
 * command carries the request type, target, chosen duration index and either the typed description
 * or a localized default.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.MailFriends;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Popups.AllianceHelp
{
	public class AttackAllianceHelpPopupContext : AllianceHelpPopupBaseContext
	{
		#region Private fields

		private long _targetId;
	
		public readonly StringProperty Description = new StringProperty();
		public readonly AvatarExtendedContext TargetAvatar = new AvatarExtendedContext();
		public readonly BoolProperty TargetSelected = new BoolProperty();

		public readonly BoolProperty CanCreateUserAttackRequest = new BoolProperty();

		public readonly StringProperty Name = new StringProperty();

		public readonly MapPosProperty Position = new MapPosProperty();

		#endregion

		#region protected methods

		protected override string TitleKey { get { return "popups-allianceHelpPopupBaseContext-title-attack"; }}

		/// <summary>
		/// Without a state the popup behaves as a sector attack request.
		/// </summary>
		protected override AllianceHelpRequestTypeId RequestTypeId { get { return CurrentState == null ? AllianceHelpRequestTypeId.AttackSector : CurrentState.RequestTypeId; } }

		protected override void Refresh(UserReadGuard user)
		{
			var hasTarget = CurrentState != null && CurrentState.TargetId != null;
			TargetSelected.Set(hasTarget);
			// This flag ignores the current target and checks only whether a sector attack request
			// could be added.
			CanCreateUserAttackRequest.Set(user.Alliance.Help.CanCreateNewRequest(AllianceHelpRequestTypeId.AttackSector, null));
				
			if (hasTarget)
			{
				// After ClearTarget the old id stays here, but CanCreateRequest turns false, so it
				// is never sent.
				_targetId = CurrentState.TargetId.Value;
				
				// Towers and alliance cities are looked up among location notes, and sectors among
				// user notes. Any other type leaves the avatar unchanged.
				switch (RequestTypeId)
				{
					case AllianceHelpRequestTypeId.AttackTower:
					case AllianceHelpRequestTypeId.AttackAllianceCity:
						TargetAvatar.Set(AppModel.LocationNotes[_targetId]);
						break;
					case AllianceHelpRequestTypeId.AttackSector:
						TargetAvatar.Set(AppModel.UserNotes[_targetId]);
						break;
				}		
			}
			
			CanCreateRequest.Set(hasTarget);
		}

		protected override BaseAddRequestAllianceHelpCmd GetAddRequestCommand()
		{
			return new AddAttackRequestAllianceHelpCmd(RequestTypeId, _targetId, DurationIndex, true, GetDescription());
		}

		protected override bool HasAnyAlerts(UserReadGuard user, out string alertText)
		{
			var reqTypeId = RequestTypeId;
			if (user.Alliance.Help.IsLimitReached(reqTypeId, null))
			{
				alertText = Localizer.Instance.Localize("clanHelp-requestItem-alertText-limitReached-attack");
				return true;
			}
			if (!user.Alliance.Help.HasRequestPermissions(reqTypeId))
			{
				alertText = Localizer.Instance.Localize("clanHelp-requestItem-alertText-hasnotPermissions");
				return true;
			}
			if (user.Alliance.Help.GetAttackRequestsCount(_targetId) > 0)
			{
				alertText = Localizer.Instance.Localize("clanHelp-requestItem-alertText-hasSameTarget");
				return true;
			}

			alertText = string.Empty;
			return false;
		}

		#endregion

		#region Private methods

		private string GetDescription()
		{
			// An empty description falls back to the localized default text.
			return !String.IsNullOrEmpty(Description) ? Description : Localizer.Instance.Localize("popups-allianceHelpBasePopup-attack-tempText");
		}

		#endregion
		
		#region Commands

		public void GoOnMapClick()
		{
			AppViewModel<MainSceneManager>.Impl.OpenMap();
			AppViewModel.Forms.Close();
			ClosePopup();
		}

		public void ChooseNoteClick()
		{
			AppViewModel.Forms.Open(FormType.MailFriendsForm, new MailFriendsContext.State { AllianceHelpModeEnabled = true });
			ClosePopup();
		}

		public void ClearTarget()
		{
			// This expects the popup to have a state. Once the id is cleared and the context is
			// marked dirty, the next Refresh sees no target and disables creation.
			CurrentState.TargetId = null;
			MarkAsDirty();
		}
		
		#endregion
	}
}
