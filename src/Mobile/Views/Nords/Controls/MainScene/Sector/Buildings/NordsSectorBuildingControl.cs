/*
 * Building control that stores a drag camera and passes it to its press control when that control
 * is a DragHandler.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Sector.Buildings
{
    public class NordsSectorBuildingControl : SectorBuildingControl
    {
        /// <summary>
        /// The camera is stored even when the press control is not a DragHandler, so it can be
        /// applied later.
        /// </summary>
        public void SetDragCamera(IDraggableCamera dragCamera)
        {
            _currentDragCamera = dragCamera;
            var dragHandler = _pressControl as DragHandler;
            if (dragHandler != null)
                dragHandler.DragCamera = dragCamera;

        }
        protected override void InitCurrentObject()
        {
            base.InitCurrentObject();
            // Reapplies the stored camera to whatever press control the base initialisation
            // leaves.
            SetDragCamera(_currentDragCamera);
        }
    }
}
