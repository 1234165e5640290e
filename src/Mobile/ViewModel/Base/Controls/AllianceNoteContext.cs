/*
 * Fills the bindable fields of one alliance card from an AllianceNote and the user's state, and
 * sends one of two commands: joining the alliance's academy or sending a membership request. Set
 * must run before OnSendRequest or OnEnterImmediately, since both read the alliance id, the note
 * and the level check that Set stores. The two wait flags ignore repeated clicks while a command
 * is running. Each Set call clears both flags.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using System;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class AllianceNoteContext : SimpleContext
	{
		public enum ButtonType
		{
			JoinAcademy,
			SendRequest
		}

		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly StringProperty Logo = new StringProperty();
		public readonly StringProperty MembersCount = new StringProperty();
		public readonly StringProperty ClanCityName = new StringProperty();
		public readonly LongProperty MembersCountNumber = new LongProperty();
		public readonly StringProperty RequiredLevel = new StringProperty();
		public readonly IntProperty RequiredLevelNumber = new IntProperty();
		public readonly IntProperty CityLevel = new IntProperty();
		public readonly BoolProperty ShowSendRequestButton = new BoolProperty();
		public readonly BoolProperty SendRequestButtonLocked = new BoolProperty();
		public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
		public readonly BoolProperty JoinAllianceButtonLocked = new BoolProperty();
		public readonly BoolProperty ShowSuccessfulRequest = new BoolProperty();
		public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();

		public AllianceNote Note { get; private set; }

		public event Action OnJoinCmdInited;

		/// <summary>
		/// Set true when the command starts. Only its error path clears it, so after success
		/// further clicks are ignored until Set is called again.
		/// </summary>
		private bool _waitJoinCommand;
		private bool _waitSendRequestCommand;
		/// <summary>
		/// Compared only against the global minimum member level, never against the note's own
		/// required level.
		/// </summary>
		private bool _userLevelIsEnough;
		
		/// <summary>
		/// Stays -1 until Set receives a non-null note.
		/// </summary>
		private long _allianceId = -1;
		public long AllianceId { get { return _allianceId; } }

		public void Set(UserReadGuard user, long allianceId, bool isAcademy)
		{
			Set(user, AppModel.AllianceNotes[allianceId], isAcademy);
		}

		public void Set(UserReadGuard user, AllianceNote note, bool isAcademy)
		{
			_waitJoinCommand = false;
			_waitSendRequestCommand = false;
			Note = note;
			// On a null note, only the wait flags and Note are reset. All displayed values and
			// AllianceId keep their previous contents.
			if (Note == null) return;
			_allianceId = Note.Id;
			AllianceName.Set(Note.Name);
			ShortName.Set(Note.ShortName);
			Logo.Set(Note.Logo);
			MembersCount.Set(Localizer.Instance.Localize("controls-allianceInfoControl-membersSimple", Note.MembersCount));
			MembersCountNumber.Set(Note.MembersCount);
			
			var requiredLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
			// The note's own level applies only when the academy is off or has zero capacity.
			// Example: the minimum is 5 and the note requires 10. With an enabled academy of
			// capacity 3, the card shows 5; with capacity 0, it shows 10.
			if (Note.AcademyData.AcademyEnabled == false || Note.AcademyData.CurrentCapacity == 0)
			{
				if (Note.RequiredMemberLevel.HasValue) requiredLevel = Note.RequiredMemberLevel.Value;
			}

			_userLevelIsEnough = user.Experience.Level >= StaticData.Current.AllianceData.MinimumMemberLevel;

			RequiredLevel.Set(Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel-levelFormat", Localizer.Instance.Localize("controls-allianceInfoControl-requiredLevel"), requiredLevel));
			RequiredLevelNumber.Set(requiredLevel);
			Emblem.Set(Logo, _allianceId, Note.Name);
			
			var hasAlreadyRequested = user.Alliance.UserAllianceRequests.Any(u => u.AllianceId == _allianceId);
			// Taken from CurrentCapacity alone, so a nonzero capacity shows the join button even
			// when AcademyEnabled is false.
			var academyIsEnabled = Note.AcademyData.CurrentCapacity != 0;
			// With no note level and a minimum of 5, a level-4 user gets a locked request button,
			// and a level-5 user does not.
			var hasEnoughLevelForEntrance = (Note.RequiredMemberLevel ?? StaticData.Current.AllianceData.MinimumMemberLevel) <= user.Experience.Level;
			
			// Without a city id, or when the location lookup gives null, the city name and level
			// keep their earlier values.
			if (note.AllianceCityId.HasValue)
			{
				var cityNote = AppModel.LocationNotes[note.AllianceCityId.Value];
				if (cityNote != null)
				{
					ClanCityName.Set(cityNote.Name);
					CityLevel.Set(cityNote.CityInfo.Level);
				}
			}

			ShowJoinAllianceButton.Set(academyIsEnabled);
			ShowSuccessfulRequest.Set(hasAlreadyRequested);
			// The request button shows only when the academy is closed and the user has no pending
			// request for this alliance.
			ShowSendRequestButton.Set(!academyIsEnabled && !hasAlreadyRequested);
			SendRequestButtonLocked.Set(!hasEnoughLevelForEntrance);
		}

		public void LockJoinAllianceButton()
		{
			JoinAllianceButtonLocked.Set(true);
		}
		
		public void LockSendRequestButton()
		{
			SendRequestButtonLocked.Set(true);
		}

		public void OnNoteAddClick()
		{

		}

		public void OnSendRequest()
		{
			if (_waitSendRequestCommand) return;
			var cmd = new AddAllianceRequestCmd(_allianceId);
			// Hiding the button on start and restoring it on error keeps exactly one of the button
			// and the success marker visible while a request is sent.
			cmd.IfStarting(cmd1 =>
			{
				_waitSendRequestCommand = true;
				ShowSendRequestButton.Set(false);
			}).IfOk(cmd2 =>
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-embassyAlliances-allianceRequestSent"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
				ShowSuccessfulRequest.Set(true);
				
			}).IfError(cmd3 =>
			{
				_waitSendRequestCommand = false;
				ShowSendRequestButton.Set(true);
			}).Execute();
		}
		
		public void OnEnterImmediately()
		{
			if (_waitJoinCommand) return;
			
			// The level check happens before OnJoinCmdInited is raised, so subscribers are not
			// notified for users who are too low.
			if (_userLevelIsEnough == false)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("Alliance_IncorrectLevelToJoinAcademy"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
				return;
			}
			
			if (OnJoinCmdInited != null)
			{
				OnJoinCmdInited();
			}

			var cmd = new AllianceJoinAcademyCmd(Note);
			// There is no success handler, so the join button stays locked after a successful
			// join.
			cmd.IfStarting(cmd1 =>
			{
				_waitJoinCommand = true;
				JoinAllianceButtonLocked.Set(true);
			}).IfError(cmd2 =>
			{
				_waitJoinCommand = false;
				JoinAllianceButtonLocked.Set(false);
			}).Execute();
		}
	}
}
