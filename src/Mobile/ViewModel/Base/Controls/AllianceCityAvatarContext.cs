/*
 * Avatar for an alliance city note. Set stores the note and picks the avatar index from static
 * city data by the city's level. A click either warns that the alliance is gone or asks whether to
 * go to the city on the map.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class AllianceCityAvatarContext : SimpleContext
    {
        private LocationNote _locationNote;
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty AvatarIndex = new IntProperty();

        public AllianceCityAvatarContext()
        {
            
        }

        public void Set(LocationNote locationNote)
        {
            // Null notes, non-city notes or missing alliance city data are ignored. The earlier
            // note and properties stay, so a click then acts on the earlier note, or does nothing
            // if there is none.
            if (locationNote == null || !locationNote.IsCity || StaticData.Current.AllianceCityData == null)
                return;
            _locationNote = locationNote;
            AvatarIndex.Set(StaticData.Current.AllianceCityData.GetCityStateByLevel(locationNote.CityInfo.Level));
            Level.Set(locationNote.CityInfo.Level);
        }

        public void OnAvatarClick()
        {
            if (_locationNote == null)
                return;

            // A finalized note gets only an OK warning; there is no navigation.
            if (_locationNote.Finalized)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMap-warning-allianceDeleted"), DialogResult.Ok, true, buttonColor: ButtonColor.Red);
                return;
            }

            // Only Yes navigates: the map opens at the note's position, then the forms are closed.
            // The callback reads _locationNote when it runs, so a Set before the answer changes
            // the target.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, result =>
            {
                if (result != DialogResult.Yes)
                    return;

                AppViewModel<MainSceneManager>.Impl.OpenMap(_locationNote.MapPos);
                AppViewModel.Forms.Close();
            }, buttonColor: ButtonColor.Red);
        }
    }
}
