/*
 * Fills the avatar image, level and alliance emblem for one user note, or fixed values for two
 * named characters. Clicking the avatar asks for confirmation and then opens the map at that user.
 * Set(UserNote) looks up the alliance itself, and the two-argument Set does the same lookup when
 * passed null. _userNote is the click target. SetMorgana and SetLapidus clear it, so clicks on
 * those avatars do nothing.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class AvatarContext : SimpleContext
	{
		public readonly IntProperty CurrentLevel = new IntProperty();
		public readonly StringProperty Avatar = new StringProperty(InitialAvatarIndex);
		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
		public readonly BoolProperty HasAnAlliance = new BoolProperty();

		/// <summary>
		/// Public switch; when false, avatar clicks are ignored.
		/// </summary>
		public bool GoToSectorEnabled = true;
		private const string InitialAvatarIndex = "0";
		private UserNote _userNote;

		public void Set(UserNote userNote)
		{
			// A null note returns early, leaving the previous avatar, level, emblem and click
			// target in place.
			if (userNote == null) return;
			var allianceNote = userNote.AllianceId == null ? null : AppModel.AllianceNotes[(long)userNote.AllianceId];
			Set(userNote, allianceNote);
		}

		public void Set(UserNote userNote, AllianceNote allianceNote)
		{
			if (userNote == null) return;

			// Falls back to the alliance cache when the caller passes no note. If the lookup also
			// gives null, HasAnAlliance is set false.
			if (allianceNote == null && userNote.AllianceId != null)
			{
				allianceNote = AppModel.AllianceNotes[(long)userNote.AllianceId];
			}
			
			_userNote = userNote;
			Avatar.Set(AvatarHelper.GetAvatarString(_userNote));
			CurrentLevel.Set(userNote.Level);

			if (allianceNote != null)
			{
				HasAnAlliance.Set(true);
				// The emblem is built from the alliance's logo string and id, then labelled with
				// its name.
				var eData = new AllianceEmblemData();
				var data = eData.Set(allianceNote.Logo, allianceNote.Id);
				AllianceEmblem.Set(data, allianceNote.Name);
			}
			else
			{
				HasAnAlliance.Set(false);
			} 
		}

		public void SetMorgana()
		{
			Avatar.Set("enemy");
			CurrentLevel.Set(0);
			HasAnAlliance.Set(false);
			_userNote = null;
		}

		public void SetLapidus()
		{
			Avatar.Set("edifier");
			CurrentLevel.Set(124);
			HasAnAlliance.Set(false);
			_userNote = null;
		}

		public void OnAvatarClick()
		{
			// Clicks are ignored while disabled, while the app is inactive, or with no note or map
			// position. They are also ignored for map states ordered at or after InactiveLocked
			// (off the map), or for the current user.
			if (!GoToSectorEnabled ||
				!AppModel.IsActive ||
				_userNote == null ||
				_userNote.MapPos == null ||
				_userNote.MapStateId >= MapStateId.InactiveLocked ||
				_userNote.Id == AppModel.UserId)
			{
				return;
			}

			// The callback reads _userNote when the user answers, so a Set call made while the
			// dialog is open changes which user the map opens on.
			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"),
				DialogResult.Yes | DialogResult.No,
				true,
				result =>
				{
					if (result != DialogResult.Yes) return;
					// Popups close first, then the map opens on the user's note, and then the open
					// forms close.
					AppViewModel.CloseAllPopups();
					AppViewModel<MainSceneManager>.Impl.OpenMap(_userNote);
					AppViewModel.Forms.Close();
				},
				buttonColor: ButtonColor.Red);
		}
	}
}
