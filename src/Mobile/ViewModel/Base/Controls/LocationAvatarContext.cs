/*
 * Shows a location avatar for either a raid location or a mine note, and on click asks whether to
 * jump to that place on the map. Each Set overload stores its source and clears the other, so
 * OnAvatarClick can tell which kind is shown by which field is non-null. A mine note with a
 * position gets an expiry message if it is an expired dynamic mine, and otherwise a yes/no prompt
 * whose yes opens the map and closes forms. An open raid location gets the same prompt, and
 * anything else gets a closed-location message.
 */
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Navigation = Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class LocationAvatarContext : SimpleContext
	{

		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();
		public readonly StringProperty TextureName = new StringProperty();
		public readonly BoolProperty  IsAttacking = new BoolProperty();
		public readonly StringProperty LevelMineTypeIndex = new StringProperty();
		
		private RaidLocation _raidLocation;
		private LocationNote _locationNote;

		public void Set(RaidLocation raidLocation)
		{
			// A null raid location leaves both fields and all properties unchanged.
			if (raidLocation == null)
				return;
			
			_locationNote = null;
			_raidLocation = raidLocation;
			
			Level.Set(raidLocation.Level);
			IsAttacking.Set(raidLocation.KindId == RaidLocationKindId.Attacking);
			// The sprite name depends on the closed state, on whether story info exists, and on
			// the IsAttacking property filled on the line above, so that line must run first.
			TextureName.Set(raidLocation.TypeId.GetRaidLocationSpriteName(raidLocation.Closed, raidLocation.StoryInfo != null, IsAttacking));
			AvatarIndex.Set(raidLocation.TypeId.GetSpriteId());
		}

		public void Set(LocationNote locationNote)
		{
			if (locationNote == null || locationNote.MineInfo == null)
				return;
			
			// The note is stored before the resource type check. A mine type without a resource
			// type still becomes the click target, but its display properties keep their previous
			// values.
			_locationNote = locationNote;
			_raidLocation = null;
			
			var mineType = StaticData.Current.MineData.GetMineType(locationNote.MineInfo.TypeId);
			if (!mineType.ResourceType.HasValue)
				return;
			
			LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)mineType.Kind, mineType.Level));
			AvatarIndex.Set((int)mineType.Kind);
			IsAttacking.Set(false);
		}

		public void OnAvatarClick()
		{
			// A note without a map position falls through to the checks below. Since setting a
			// note cleared the raid location, the closed-location message is shown.
			if (_locationNote != null && _locationNote.MapPos != null)
			{
				if (_locationNote.IsDynamicMine && _locationNote.IsExpiredDynamicMine())
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-dynamicMineLocationAvatarPrefab-expiredLocation"),
						DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
				}
				else
				{
					// Regular and dynamic mines use different alert texts, but both get the same
					// yes/no handling.
					var dialogTextKey = !_locationNote.IsDynamicMine ? "controls-mineLocationAvatarPrefab-goToMapAlert" : "controls-dynamicMineLocationAvatarPrefab-goToMapAlert";
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(dialogTextKey), DialogResult.Yes | DialogResult.No, true, result =>
					{
						if (result != DialogResult.Yes)
							return;

						AppViewModel<MainSceneManager>.Impl.OpenMap(_locationNote.MapPos);
						AppViewModel.Forms.Close();
					}, null, null, false, Navigation.ButtonColor.Red);
				}
			}
			else if (_raidLocation != null && !_raidLocation.Closed)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-raidLocationAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
				{
					if (result != DialogResult.Yes)
						return;

					AppViewModel<MainSceneManager>.Impl.OpenMap(_raidLocation.MapPos);
					AppViewModel.Forms.Close();
				}, null, null, false, Navigation.ButtonColor.Red);
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
			}
		}
	}
}
