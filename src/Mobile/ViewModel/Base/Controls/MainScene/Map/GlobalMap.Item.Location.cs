/*
 * Shows a mine location note on the global map. Every refresh updates the position and the
 * dynamic-mine flag. The view data, type index and level-type index are rebuilt only after Set has
 * installed a different note, using static mine data looked up by the note's type id. Set treats
 * notes as equal when both map id and occupant user match, so a change of occupant forces a
 * rebuild. Opening the menu picks the fixed or the dynamic mine popup, and an expired dynamic mine
 * opens nothing.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
	public class GlobalMapLocationContext : GlobalMapItemContext<LocationNote>
	{
		#region Props

		public readonly Property<LocationView> View = new Property<LocationView>();
		public readonly IntProperty MineTypeIndex = new IntProperty();
		public readonly StringProperty LevelMineTypeIndex = new StringProperty();
		public readonly BoolProperty IsDynamicMine = new BoolProperty();

		#endregion

		protected override void OnRefresh(UserReadGuard user)
		{
			Position.Set(Note.MapPos);
			IsDynamicMine.Set(Note != null && Note.IsDynamicMine);

			if (!NoteChanged)
			{
				return;
			}

			// If the type id has no static entry, the view and both indexes keep their previous
			// values.
			var mineType = StaticData.Current.MineData.GetMineType(Note.MineInfo.TypeId);
			if (mineType == null)
			{
				return;
			}

			// Dynamic mines show their type's name, while fixed mines show the note's own name.
			View.Set(new LocationView
			{
				Kind = mineType.Kind,
				LocationName = Note.IsDynamicMine ? mineType.TypeName : Note.Name,
				Level = mineType.Level,
				MapPos = LocationsHelper.GetMapPosString(Note.MapPos),
			});

			// Biochip mines get one index per level, offset from the kind value: for kind value k
			// at level 3 the index is k + 2. Every other kind uses its kind value regardless of
			// level.
			var mineTypeIndex = mineType.Kind == MineKindId.Biochips
				? (int) mineType.Kind + mineType.Level - 1
				: (int) mineType.Kind;

			MineTypeIndex.Set(mineTypeIndex);
			LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int) mineType.Kind, mineType.Level));
		}

		protected override bool CheckEquals(LocationNote value)
		{
			// Because the occupant is compared too, a note with the same id but a different
			// occupant passes Set and rebuilds the view.
			return MapId == value.GetMapId() && Note.OccupantUserId == value.OccupantUserId;
		}

		public override void OpenMenu()
		{
			if (Note == null)
			{
				return;
			}

			if (!Note.IsDynamicMine)
			{
				AppViewModel.Popups.Open(PopupType.GlobalMapLocationMenuPopup, Note);
			}
			else
			{
				if (!Note.IsExpiredDynamicMine())
				{
					AppViewModel.Popups.Open(PopupType.GlobalMapDynamicLocationMenuPopup, Note);
				}
			}
		}

		public class LocationView
		{
			public MineKindId Kind;
			public string LocationName;
			public int Level;
			public string MapPos;
		}
	}
}
