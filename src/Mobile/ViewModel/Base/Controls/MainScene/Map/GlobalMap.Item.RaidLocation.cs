/*
 * Shows a raid location on the global map and opens its menu. It listens to the user's raid
 * location changes, filtered by this location's id. Each refresh sets the position and the
 * destroyed flag. A closed location gets the empty view and image 0. Otherwise the view, kind
 * index and sprite index are rebuilt on the first refresh or after a new note, from the static
 * raid location type. A pointer flag can be switched from outside and is cleared when the menu
 * opens.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
	public class GlobalMapRaidLocationContext : GlobalMapItemContext<RaidLocation>
	{

		#region Props

		public readonly Property<RaidLocationView> View = new Property<RaidLocationView>();
		public readonly BoolProperty IsDestroyed = new BoolProperty();
		public readonly BoolProperty ShowPointer = new BoolProperty();
		public readonly IntProperty LocationTypeIndex = new IntProperty();
		public readonly IntProperty LocationImageIndex = new IntProperty();

		#endregion

		public GlobalMapRaidLocationContext()
		{
		}

		#region Implementation of GlobalMapItemContext

		protected override void Subscribe(UserReadGuard user)
		{
			// Without a note there is no id to filter on, so no subscription is made.
			if (MapId == null)
			{
				return;
			}
			Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, rl => rl.Id == MapId.EntityId);
		}

		protected override void OnRefresh(UserReadGuard user)
		{
			Position.Set(new MapPosStruct(Note.MapPos));
			IsDestroyed.Set(Note.Closed);

			// A closed location is reset on every refresh, whatever NoteChanged says.
			if (IsDestroyed)
			{
				View.Set(RaidLocationView.Empty);
				LocationImageIndex.Set(0);
				return;
			}

			// A null view marks the first build, which runs even when NoteChanged is already
			// false.
			if (View.Value != null && !NoteChanged)
			{
				return;
			}

			var locationType = StaticData.GetRaidLocationType(Note.TypeId);
			if (locationType == null)
			{
				// Unknown type ids get the empty view, and the type and image indexes keep their
				// earlier values.
				View.Set(RaidLocationView.Empty);
				return;
			}

			// Defensive maps to index 0. Every other kind maps to 1.
			LocationTypeIndex.Set(locationType.KindId == RaidLocationKindId.Defensive ? 0 : 1);
			LocationImageIndex.Set(Note.TypeId.GetSpriteId());

			// The story mission flag is true only when the note carries story info.
			View.Set(new RaidLocationView
			{
				Level = Note.Level,
				Type = Note.TypeId,
				Name = locationType.Name,
				IsAttacking = locationType.KindId == RaidLocationKindId.Attacking,
				IsStoryMission = Note.StoryInfo != null
			});
		}

		#endregion

		public override void OpenMenu()
		{
			// A closed location opens no menu and leaves the pointer state as it is.
			if (Note.Closed)
			{
				return;
			}

			TogglePointer(false);
			AppViewModel.Popups.Open(PopupType.GlobalMapRaidLocationMenuPopup, Note);
		}

		public void TogglePointer(bool enabled)
		{
			ShowPointer.Set(enabled);
		}

		#region Nested Types

		public class RaidLocationView
		{
			public RaidLocationTypeId Type;
			public int Level;
			public string Name;
			public bool IsAttacking;
			public bool IsStoryMission;

			/// <summary>
			/// One shared instance. Its placeholder name marks a view that has no location data.
			/// </summary>
			public static readonly RaidLocationView Empty = new RaidLocationView {Name = "<EMPTY>"};
		}

		#endregion
	}
}
