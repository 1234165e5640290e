/*
 * Binds the note for one alliance city on the map to observable properties that the map view
 * reads. On each refresh it reloads the note by entity id from the location notes. Only when that
 * note is a city does it fill the level, name, protection and downgrade flags, the state image
 * index and, if the occupant alliance's note is loaded, that alliance's emblem and short name. It
 * refreshes again when this note's id changes or when the user's alliance or alliance city
 * changes. While enabled it follows the global map mode to set the towers flag.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapAllianceCityContext : GlobalMapItemContext<LocationNote>
    {
        #region Props

        public readonly IntProperty GlobalMapImageProperty = new IntProperty();
        public readonly BoolProperty IsTowersMode = new BoolProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty ShowNoviceDome = new BoolProperty();
        public readonly BoolProperty FireEnabled = new BoolProperty();
        public readonly BoolProperty IsEnabled = new BoolProperty();

        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();
        public readonly StringProperty CityName = new StringProperty();
        public readonly StringProperty AvatarAbr = new StringProperty();
        public readonly BoolProperty IsCurrentUser = new BoolProperty();

        #endregion

        public override void OpenMenu()
        {
            AppViewModel.Popups.Open(PopupType.GlobalMapAllianceCityMenuPopup, Note);
        }

        #region Implementation

        protected override void Subscribe(UserReadGuard user)
        {
            // The filter limits refreshes to changes of this city's own note, so changes to other
            // notes are ignored.
            Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => MapId.EntityId == id);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        protected override void OnRefresh(UserReadGuard user)
        {
            // Towers mode is updated first so that it stays current even when the method returns
            // early on a missing or non-city note.
            GlobalMapStateOnChange();
            // The note is read again from the store on every refresh instead of being kept from
            // Set, so the latest data is shown.
            Note = AppModel.LocationNotes[MapId.EntityId];

            // On a missing or non-city note, all other properties keep their previous values.
            if (Note == null || !Note.IsCity)
            {
                return;
            }

            FireEnabled.Set(AppModel.LocationNotes.IsAllianceCityInDowngradeBlockingPeriod(Note));
            ShowNoviceDome.Set(AppModel.LocationNotes.IsAllianceCityUnderNoviceProtection(Note));

            GlobalMapImageProperty.Set(AllianceCityHelper.GetCityStateIndex(Note));
            Position.Set(Note.MapPos);

            Level.Set(Note.CityInfo.Level);
            CityName.Set(Note.Name);

            // Emblem and abbreviation are cleared before the occupant lookup. A city with no
            // occupant, or whose occupant alliance note is not loaded, then shows none instead of
            // an earlier occupant's.
            AllianceEmblem.Clear();
            AvatarAbr.Set(string.Empty);
            // True only when the user is in an alliance whose id matches the city's owning
            // alliance id, which is checked separately from the occupant.
            IsCurrentUser.Set(user.Alliance.HasAlliance && user.Alliance.Id == Note.CityInfo.AllianceId);

            if (Note.OccupantAllianceId != null)
            {
                var alliance = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
                if (alliance != null)
                {
                    var emblemData = new AllianceEmblemData().Set(alliance.Logo, alliance.Id);
                    AllianceEmblem.Set(emblemData, alliance.Name);
                    AvatarAbr.Set(alliance.ShortName);
                }
            }
        }

        protected override void OnEnabled()
        {
            IsEnabled.Set(true);
            // Subscribed here and removed in OnDisabled, so mode changes only reach enabled items.
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
        }

        protected override void OnDisabled()
        {
            // The fire flag is switched off on disable and set again by the next refresh.
            FireEnabled.Set(false);

            IsEnabled.Set(false);
            // Removing the handler is guarded by the manager's initialized flag before its Context
            // is reached.
            if (AppViewModel<MainSceneManager>.Impl.IsInitialized)
            {
                AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
            }
        }

        private void GlobalMapStateOnChange()
        {
            // A mode value of 1 sets towers mode, and any other value clears it.
            IsTowersMode.Set(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode == 1);
        }

        #endregion
    }
}
