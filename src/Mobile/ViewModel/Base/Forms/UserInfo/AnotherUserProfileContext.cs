/*
 * Shows another user's profile. Set stores the user id, then marks the context dirty and
 * resubscribes. Subscribe listens only for note changes on that id. Refresh copies avatar, name,
 * sector skin, rank, map position and rating from the cached user note, and the alliance name and
 * short name when that alliance's note exists. OnGoToOnMap opens the main map at the same note.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
	public class AnotherUserProfileContext : RefreshableContext {
		/// <summary>
		/// Null until Set is called; Subscribe, Refresh and OnGoToOnMap all return early while it
		/// is null.
		/// </summary>
		private long? _userId;

		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly StringProperty AllianceName = new StringProperty();
		/// <summary>
		/// Starts at -1 and keeps that value until a refresh finds a user note.
		/// </summary>
		public readonly IntProperty SectorSkinId = new IntProperty(-1);
		public readonly StringProperty RankString = new StringProperty();
		public readonly OwnRatingSimpleContext OweRaitingContext = new OwnRatingSimpleContext();

		public void Set(long userId) {
			_userId = userId;
			MarkAsDirtyAndResubscribe();
		}

		protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user) {
			if (_userId == null) {
				return;
			}
			// The predicate keeps only changes whose id matches the shown user, so other users'
			// note updates do not trigger a refresh here.
			Subscriber.Enable(AppModel.UserNotes.NoteChanged, id => _userId == id);
		}

		protected override void Refresh(Core.Model.Gameplay.UserReadGuard user) {
			if (_userId == null) {
				return;
			}
			Core.Model.Gameplay.Users.Notes.UserNote userNote = AppModel.UserNotes[(long)_userId];
			// Without a cached note, every property keeps whatever an earlier refresh set.
			if (userNote == null) {
				return;
			}
			AvatarContext.Set(userNote);
			Name.Set(userNote.SectorName);
			SectorSkinId.Set(GlobalMapSectorsHelper.GetSectorSkin(userNote));
			OweRaitingContext.Set((long)_userId, Assets.Core.Model.Gameplay.Ratings.RatingPeriod.AllTime);
			RankString.Set(userNote.AllianceRankId == null ? string.Empty : userNote.AllianceRankId.Value.ToString());
			// MapPos, AllianceName and ShortName are only written when their data exists, so
			// values from an earlier refresh remain otherwise.
			if (userNote.MapPos != null) {
				MapPos.Set(userNote.MapPos.ToString());
			}
			if (userNote.AllianceId == null) {
				return;
			}
			AllianceNote alliance = AppModel.AllianceNotes[(long)userNote.AllianceId];
			if (alliance == null) {
				return;
			}
			AllianceName.Set(alliance.Name);
			ShortName.Set(alliance.ShortName);
		}

		public void OnGoToOnMap() {
			if (_userId == null) {
				return;
			}
			Core.Model.Gameplay.Users.Notes.UserNote userNote = AppModel.UserNotes[(long)_userId];
			if (userNote == null) {
				return;
			}
			AppViewModel<MainSceneManager>.Impl.OpenMap(userNote);
		}
	}
}
