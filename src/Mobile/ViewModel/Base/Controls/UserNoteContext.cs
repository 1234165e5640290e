/*
 * Fills the display properties of one player's card from the user note cache: sector, map
 * coordinates, alliance, relation status, level, experience and favourite flag. Set binds the
 * context to the live model and resubscribes, so Refresh redraws when the note, alliance notes,
 * favourites or the player's own state change. SetStatic instead keeps a supplied note and its
 * cluster, updates at once without a user guard, and fetches the alliance through a server
 * command. Both paths end in UpdateProperties, which hands off to the Refresh helpers. Click
 * handlers open the contact-note popup or a user info form.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class UserNoteContext : RefreshableContext, ISettableContext<UserNote>, ISettableContext<long>
	{
		public UserNote StaticNote { get; private set; }
		public UserNote OldNote { get; private set; }
		
		/// <summary>
		/// SetStatic sets this cluster; otherwise the first Refresh fills it with the current
		/// cluster.
		/// </summary>
		private int? _clusterId;
		/// <summary>
		/// Stays true while an alliance notes request is in flight, so repeated updates of a static
		/// note start no second request. It is cleared when the command finishes.
		/// </summary>
		private bool _allianceNotesCmdStarted;
		/// <summary>
		/// Becomes true after the first successful alliance notes reply, and only then may later
		/// requests use the cache.
		/// </summary>
		private bool _allianceNotesGot;

		public readonly StringProperty SectorName = new StringProperty();
		public readonly StringProperty MapPosX = new StringProperty();
		public readonly StringProperty MapPosY = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty ExtendedAllianceName = new StringProperty();
		public readonly StringProperty Status = new StringProperty();
		public readonly StringProperty AvatarAbr = new StringProperty();
		public readonly LongProperty CurrentExperience = new LongProperty();
		public readonly LongProperty ExperienceForNextLevel = new LongProperty();
		public readonly BoolProperty IsCurrentUser = new BoolProperty();
		public readonly BoolProperty IsFavoriteUser = new BoolProperty();
		public readonly IntProperty FavUserTypeId = new IntProperty();
		public readonly IntProperty UserMapStateId = new IntProperty();
		public readonly IntProperty UserStatusIndex = new IntProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly AvatarContext AvatarContext = new AvatarContext();

		/// <summary>
		/// -1 means no user is bound.
		/// </summary>
		private long _userId = -1;
		public long UserId { get { return _userId; } }

		public int? ActiveVIPLevel { get; private set; }

		public UserNoteContext() { }
		
		/// <summary>
		/// When the same id is already bound, the method returns without a lookup. Otherwise it
		/// resolves the note from the cache and hands it to Set(UserNote), which unbinds if the
		/// result is null.
		/// </summary>
		public void Set(long userId)
		{
			if (_userId == userId)
				return;

			var note = AppModel.UserNotes[userId];
			Set(note);
		}

		/// <summary>
		/// Rebinding happens only for a new id or a null note. The context is marked dirty and
		/// resubscribed because the events it listens to depend on whether the id is the current
		/// player's.
		/// </summary>
		public void Set(UserNote note)
		{
			if (note == null)
			{
				_userId = -1;
			}
			else if (_userId != note.Id)
			{
				_userId = note.Id;
			}
			else
				return;

			OldNote = note;
			MarkAsDirtyAndResubscribe();
		}

		/// <summary>
		/// The cluster is stored even when the same id causes an early return. With no user guard,
		/// the update sets the current-user flag to false and experience to zero.
		/// </summary>
		public void SetStatic(UserNote note, int clusterId)
		{
			_clusterId = clusterId;

			if (note == null)
			{
				_userId = -1;
			}
			else if (_userId != note.Id)
			{
				_userId = note.Id;
			}
			else
				return;

			StaticNote = note;
			UpdateProperties(null);
		}

		/// <summary>
		/// The current player listens to their own unit, experience, sector and character events.
		/// Another player listens to its note (filtered by id), alliance notes and the favourites
		/// list. An unbound context subscribes to nothing.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			if (_userId == AppModel.UserId)
			{
				Subscriber.Enable(user.Units.OnMapPosChanged);
				Subscriber.Enable(user.Experience.OnChanged);
				Subscriber.Enable(user.Experience.OnLevelChanged);
				Subscriber.Enable(user.Sector.OnUserInfoChanged);
				Subscriber.Enable(user.Character.OnCharacterChanged);
			}
			else if (_userId > 0)
			{
				Subscriber.Enable(AppModel.UserNotes.NoteChanged, n => n == _userId);
				Subscriber.Enable(AppModel.AllianceNotes.NotesChanged);
				Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
			}
		}

		/// <summary>
		/// Falls back to the current cluster when SetStatic supplied none, and fetches the note
		/// from the model if none is stored yet.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			if (!_clusterId.HasValue)
				_clusterId = AppModel.Auth.GetCurrentClusterId();

			if (OldNote == null)
				OldNote = AppModel.UserNotes[_userId];

			UpdateProperties(user);
		}

		/// <summary>
		/// A static note takes priority over the cached one. Without any note, the card shows
		/// placeholders and a fallback avatar, and the remaining properties keep their old values.
		/// </summary>
		private void UpdateProperties(UserReadGuard user)
		{
			var note = StaticNote ?? AppModel.UserNotes[_userId];
			if (note == null)
			{
				SectorName.Set("???");
				RefreshMapPos(null);
				Status.Set(string.Empty);
				IsCurrentUser.Set(false);
				IsFavoriteUser.Set(false);
				AvatarContext.SetLapidus();
				return;
			}

			SectorName.Set(note.SectorName);
			RefreshMapPos(note);
			RefreshExperienceAndFlags(user, note);
			RefreshStatus(note);
			Level.Set(note.Level);
			UserMapStateId.Set((int)note.MapStateId);
			ActiveVIPLevel = note.ActiveVipLevel;
			
			if (!note.AllianceId.HasValue)
			{
				AvatarContext.Set(note);
				AllianceName.Set(string.Empty);
				return;
			}
			
			// A live note reads its alliance from the cache, which the NotesChanged subscription
			// keeps current. A static note asks the server: the avatar is first drawn without the
			// alliance, then redrawn with it when the reply arrives.
			if (StaticNote == null)
			{
				var allianceNote = AppModel.AllianceNotes[note.AllianceId.Value];
				SetAllianceInfo(allianceNote);
				AvatarContext.Set(note, allianceNote);
				return;
			}
			else if (!_allianceNotesCmdStarted)
			{
				_allianceNotesCmdStarted = true;
				// The cache is allowed only when the app is active, the note's cluster is the
				// current one and an earlier reply has arrived. A note from another cluster
				// therefore always goes to the server.
				var useCache = AppModel.IsActive && _clusterId == AppModel.Auth.GetCurrentClusterId() && _allianceNotesGot;

				var cmd = new AllianceGetNotesCmd(new List<long> { note.AllianceId.Value }, useCache);
				// Sends the request to the cluster the static note came from.
				if (_clusterId != null)
					cmd.SetCluster(_clusterId.Value);
				cmd.IfOk(cmdd =>
				{
					_allianceNotesGot = true;
					var getNotesCmd = (AllianceGetNotesCmd) cmdd;
					// A reply without data leaves the alliance fields and avatar as they were.
					if (getNotesCmd.Response.Dto == null)
						return;
				
					var allianceNote = getNotesCmd.Response.Dto.FirstOrDefault(a => a.Id == note.AllianceId.Value);
					SetAllianceInfo(allianceNote);
					AvatarContext.Set(note, allianceNote);
				}).IfFinished(cmdd => { _allianceNotesCmdStarted = false; }).Execute();
			}
			
			AvatarContext.Set(note);
		}

		/// <summary>
		/// A null alliance note clears only AllianceName; ExtendedAllianceName and AvatarAbr keep
		/// their previous values.
		/// </summary>
		private void SetAllianceInfo(AllianceNote allianceNote)
		{
			var name = string.Empty;
			if (allianceNote != null)
			{
				name = allianceNote.Name;
				ExtendedAllianceName.Set(string.Format("{0} {1}",
					Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"), allianceNote.Name));
				AvatarAbr.Set(allianceNote.ShortName);
			}
			AllianceName.Set(name);
		}

		private void RefreshMapPos(UserNote note)
		{
			// Coordinates are shown only for map states ordered at or before ActiveMoving.
			// Otherwise the position string is built from null and X and Y show "??".
			var hasCoordinates = note != null && note.MapPos != null && note.MapStateId <= MapStateId.ActiveMoving;
			MapPos.Set(LocationsHelper.GetMapPosString(hasCoordinates ? note.MapPos : null));
			MapPosX.Set(hasCoordinates ? note.MapPos.X.ToString() : "??");
			MapPosY.Set(hasCoordinates ? note.MapPos.Y.ToString() : "??");
		}

		/// <summary>
		/// The helper returns -1 when there is no favourite icon, and that clears the favourite
		/// flag while FavUserTypeId keeps its old value. Experience within the level is computed,
		/// as in the level control, only for the current player with a live guard and a level
		/// inside the table; every other case gives 0 and 0.
		/// </summary>
		private void RefreshExperienceAndFlags(UserReadGuard user, UserNote note)
		{
			if (user != null)
			{
				IsCurrentUser.Set(_userId == AppModel.UserId);

				var favoriteUser = user.KnownUsers.GetFavoriteUser(_userId);
				if (favoriteUser != null)
				{
					var favoriteUserTypeId = AvatarHelper.GetFavoriteUserIconTypeId(favoriteUser.TypeId);
					IsFavoriteUser.Set(favoriteUserTypeId != -1);
					if (IsFavoriteUser.Value)
						FavUserTypeId.Set(favoriteUserTypeId);
				}
				else
					IsFavoriteUser.Set(false);
			}
			else
				IsCurrentUser.Set(false);
			
			if (IsCurrentUser.Value && user != null)
			{
				var curExp = user.Experience.Experience;
				var exps = StaticData.Current.UserLevelData.PointsForLevel;
				var level = note.Level;
				if (level > 0 && level < exps.Length)
				{
					var nextLevelExperience = exps[level];
					var curLevelExperience = exps[level - 1];

					CurrentExperience.Set(curExp - curLevelExperience);
					ExperienceForNextLevel.Set(nextLevelExperience - curLevelExperience);
					return;
				}
			}

			CurrentExperience.Set(0);
			ExperienceForNextLevel.Set(0);
		}

		private void RefreshStatus(UserNote note)
		{
			// While the app is inactive, the status properties keep their previous values.
			if (!AppModel.IsActive)
				return;

			// A relation label is shown only for the inactive and ActiveMoving map states.
			if (note.MapStateId != MapStateId.InactiveLocked && note.MapStateId != MapStateId.InactiveFree && note.MapStateId != MapStateId.ActiveMoving)
			{
				UserStatusIndex.Set(0);
				Status.Set(string.Empty);
				return;
			}

			var usStatus = AppModel.UserNotes.GetUserNoteStatus(note);

			// UserStatusIndex groups the statuses: 1 for Ally and Helper, 2 for Enemy, 0 for all
			// others.
			switch (usStatus)
			{
				case UserNote.UserNoteStatus.Ally:
					UserStatusIndex.Set(1);
					Status.SetLocalizedValue("common-UserNoteStatus-Ally");
					break;
				case UserNote.UserNoteStatus.DemoUser:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-DemoUser");
					break;
				case UserNote.UserNoteStatus.Enemy:
					UserStatusIndex.Set(2);
					Status.SetLocalizedValue("common-UserNoteStatus-Enemy");
					break;
				case UserNote.UserNoteStatus.Foe:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-Foe");
					break;
				case UserNote.UserNoteStatus.Friend:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-Friend");
					break;
				case UserNote.UserNoteStatus.Helper:
					UserStatusIndex.Set(1);
					Status.SetLocalizedValue("common-UserNoteStatus-Helper");
					break;
				case UserNote.UserNoteStatus.NewUser:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-NewUser");
					break;
				default:
					UserStatusIndex.Set(0);
					Status.SetLocalizedValue("common-UserNoteStatus-UnknownUser");
					break;
			}
		}

		/// <summary>
		/// Closes any open popups first. If the favourites limit is reached, a red message box
		/// appears instead of the note popup; otherwise the popup receives this context as its
		/// state.
		/// </summary>
		public void OnNoteAddClick()
		{
			using (var user = AppModel.ReadUser())
			{
				AppViewModel.Popups.CloseAllPopups();

				if (!user.KnownUsers.CanAddFavoriteUser(UserId))
				{
					AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("popup-knownUsers-limitExceeded"), DialogResult.Ok,
						true, null, null, null, false, ButtonColor.Red);
					return;
				}

				AppViewModel.Alerts.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State { UserNote = this });
			}
		}

		/// <summary>
		/// Does nothing while the app is inactive or no user is bound. The player's own id opens
		/// the own info form, and any other id opens the other player's form with that id.
		/// </summary>
		public void OnAvatarClick()
		{
			if (!AppModel.IsActive || _userId < 0)
				return;

			using (var user = AppModel.ReadUser())
			{
				if (user.Id == _userId)
					AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, null);
				else
					AppViewModel.Forms.Open(FormType.AnotherUserInfoForm, new AnotherUserInfoContext.State { UserId = _userId });
			}
		}
	}
}
