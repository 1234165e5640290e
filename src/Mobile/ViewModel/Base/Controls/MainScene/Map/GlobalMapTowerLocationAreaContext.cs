/*
 * Bare map item for the area around a tower location. It shows nothing itself: each refresh raises
 * OnRefreshed with this context, so a listener can redraw from LocationNote. A change in occupant
 * alliance or tower level makes the note count as different.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapTowerLocationAreaContext : GlobalMapItemContext<LocationNote>
    {
        #region Properties

        #endregion

        #region Constructors

        #endregion

        #region Events

        /// <summary>
        /// Raised on every OnRefresh; subscribers read the current note through LocationNote.
        /// </summary>
        public event System.Action<GlobalMapTowerLocationAreaContext> OnRefreshed;

        #endregion

        #region Methods

        public LocationNote LocationNote
        {
            get { return Note; }
        }

        protected override bool CheckEquals(LocationNote value)
        {
            return base.CheckEquals(value)
                    && Note.OccupantAllianceId == value.OccupantAllianceId
                    && Note.TowerInfo.Level == value.TowerInfo.Level;
        }

        protected override void OnRefresh(UserReadGuard user)
        {
            if (OnRefreshed != null)
                OnRefreshed(this);
        }

        public override void OpenMenu()
        {

        }

        #endregion
    }
}
