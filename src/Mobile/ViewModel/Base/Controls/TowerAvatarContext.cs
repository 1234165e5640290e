/*
 * Avatar for a tower that is filled from either a location note or a location and shows the tower
 * level together with an avatar index one below it. When either source has a map position, a click
 * asks the user whether to go to the map. On Yes it opens the map at that position and then calls
 * Forms.Close.
 */
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class TowerAvatarContext : SimpleContext
    {
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty AvatarIndex = new IntProperty();

        private LocationNote _locationNote;
        private Location _location;

        public TowerAvatarContext()
        {
        }

        public void Set(LocationNote locationNote)
        {
            // A null note or a note that is not a tower is ignored, and the earlier values stay in
            // place.
            if (locationNote == null || !locationNote.IsTower) return;

            _locationNote = locationNote;

            // The index is zero-based: level 1 maps to avatar 0, and level 3 maps to 2.
            AvatarIndex.Set(locationNote.TowerInfo.Level - 1);
            Level.Set(locationNote.TowerInfo.Level);
        }

        public void Set(Location location)
        {
            // Ignored unless the location carries tower data.
            if (location == null || location.GameData.TowerData == null)
            {
                return;
            }

            _location = location;

            AvatarIndex.Set(location.GameData.TowerData.Level - 1);
            Level.Set(location.GameData.TowerData.Level);
        }

        public void OnAvatarClick()
        {
            // Either source can enable the prompt; if both Set overloads have been called, both
            // fields are set, since neither overload clears the other.
            if ((_locationNote != null && _locationNote.MapPos != null) || (_location != null && _location.GameData.MapPos != null))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-towerAvatarPrefab-goToMapAlert"),
                                                    DialogResult.Yes | DialogResult.No,
                                                    true,
                                                    result =>
                                                    {
                                                        // Any answer other than Yes closes the prompt and
                                                        // does nothing else.
                                                        if (result != DialogResult.Yes) return;

                                                        // Uses the note's map position first and falls back
                                                        // to the location's position when the note or its
                                                        // position is missing.
                                                        AppViewModel<MainSceneManager>.Impl.OpenMap(_locationNote == null || _locationNote.MapPos == null ? _location.GameData.MapPos : _locationNote.MapPos, 0);
                                                        AppViewModel.Forms.Close();
                                                    },
                                                    buttonColor: ButtonColor.Red);
            }
        }
    }
}
