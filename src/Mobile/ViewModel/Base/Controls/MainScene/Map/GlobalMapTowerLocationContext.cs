/*
 * Map marker context for a tower location. It shows a tower icon when no alliance holds the tower,
 * or the occupying alliance's emblem, tag and name when one does. Icons appear only while the
 * global map is in Towers mode. OnEnabled and OnDisabled attach and detach a listener on the map
 * mode. Subscribe refreshes the marker on changes to its own location note, and OnRefresh resolves
 * the occupant through AppModel.AllianceNotes.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapTowerLocationContext : GlobalMapItemContext<LocationNote>
    {
        #region Properties

        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public readonly IntProperty GlobalMapImageProperty = new IntProperty();
        public readonly IntProperty AllianceEmblemScaleIndex = new IntProperty();

        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty AvatarAbr = new StringProperty();
        public readonly StringProperty Name = new StringProperty();

        public readonly BoolProperty IsTowersMode = new BoolProperty();
        public readonly BoolProperty HasPlayerOwner = new BoolProperty();
        public readonly BoolProperty ShowTowerIcon = new BoolProperty();
        public readonly BoolProperty ShowAllianceLogo = new BoolProperty();

        #endregion

        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// Occupant alliance, name and tower level are compared together with the base check;
        /// TowerInfo must be non-null on both notes.
        /// </summary>
        protected override bool CheckEquals(LocationNote value)
        {
            return base.CheckEquals(value)
                    && Note.OccupantAllianceId == value.OccupantAllianceId
                    && Note.Name == value.Name
                    && Note.TowerInfo.Level == value.TowerInfo.Level;
        }

        protected override void OnEnabled()
        {
            // Listens to map mode changes while enabled; OnDisabled removes the handler.
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
        }

        protected override void OnDisabled()
        {
            // Hides both icons so a disabled marker shows nothing before it is re-enabled.
            ShowTowerIcon.Set(false);
            ShowAllianceLogo.Set(false);

            // Unsubscribes only while the main scene manager is initialized, since its Context is
            // reached to detach the handler.
            if (AppViewModel<MainSceneManager>.Impl.IsInitialized)
                AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
        }

        /// <summary>
        /// Tower icon for an unowned tower and alliance logo for an owned one, and only in Towers
        /// mode. It reads HasPlayerOwner as last set by OnRefresh.
        /// </summary>
        private void GlobalMapStateOnChange()
        {
            IsTowersMode.Set(AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Value ==
                             BaseGlobalMapContext.GlobalMapStates.Towers);
            ShowTowerIcon.Set(IsTowersMode.Value && !HasPlayerOwner.Value);
            ShowAllianceLogo.Set(IsTowersMode.Value && HasPlayerOwner.Value);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Without a note there is no entity to filter on. Otherwise only changes to this
            // location's note trigger a refresh.
            if (Note == null)
                return;

            Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => MapId.EntityId == id);
        }

        protected override void OnRefresh(UserReadGuard user)
        {
            // Notes without tower info leave every property as it was.
            var note = Note.TowerInfo;

            if (note == null)
                return;

            // Updates IsTowersMode to the current map mode. The icon flags it sets are recomputed
            // below, after HasPlayerOwner is updated for this note.
            GlobalMapStateOnChange();

            Position.Set(Note.MapPos);
            // Tower levels start at 1 and image indexes at 0, so level 3 selects image 2.
            GlobalMapImageProperty.Set(note.Level - 1);

            AllianceNote allianceNote = null;

            if (Note.OccupantAllianceId != null)
            {
                allianceNote = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
                HasPlayerOwner.Set(true);
            }
            else
                HasPlayerOwner.Set(false);

            ShowTowerIcon.Set(IsTowersMode.Value && !HasPlayerOwner.Value);
            ShowAllianceLogo.Set(IsTowersMode.Value && HasPlayerOwner.Value);

            // An occupied tower whose alliance note is missing or unnamed is shown like an unowned
            // tower's details, with the alliance logo hidden.
            if (allianceNote == null || allianceNote.Name == null)
            {
                AllianceEmblem.Clear();
                AllianceEmblemScaleIndex.Set(0);
                Level.Set(0);
                AvatarAbr.Set(string.Empty);
                Name.Set(string.Empty);
                ShowAllianceLogo.Set(false);

                return;
            }

            var shieldData = new AllianceEmblemData();
            AllianceEmblemData emblem = shieldData.Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(emblem, allianceNote.Name);
            AllianceEmblemScaleIndex.Set(note.Level - 1);
            // Wraps the alliance short name in brackets, so "ABC" becomes "[ABC]".
            AvatarAbr.Set("[" + allianceNote.ShortName + "]");
            Name.Set(Note.Name);
            Level.Set(note.Level);
        }

        public override void OpenMenu()
        {
            AppViewModel.Popups.Open(PopupType.GlobalMapTowerMenuPopup, Note);
        }

        #endregion
    }
}
