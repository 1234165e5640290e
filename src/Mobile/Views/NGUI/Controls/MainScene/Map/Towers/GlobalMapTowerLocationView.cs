using Assets.Core.Model.Gameplay.Map;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Towers
{
    /// <summary>
    /// Overall global map tower location binding.
    /// </summary>
    public class GlobalMapTowerLocationView : OverallMapView<GlobalMapTowerLocationContext>
    {
        /// <summary>
        /// Image of tower location.
        /// </summary>
        public SpriteRenderer Image;

        /// <summary>
        /// Tower flag renderer.
        /// </summary>
        public DragHandler TowersClanImageClickHandler;

        /// <summary>
        /// Getter for image size.
        /// </summary>
        public override SpriteRenderer ImageRenderer { get { return Image; } }

        /// <summary>
        /// Updates game object name.
        /// </summary>
        public void UpdateName()
        {
            if (Context != null)
                name = "Tower#" + Context.MapId;
        }

        /// <summary>
        /// Invokes when global map state is changed.
        /// </summary>
        protected override void GlobalMapStateOnChange()
        {
            // The name is refreshed before the base handler runs, so anything the base does
            // already sees the "Tower#" name built from the map id.
            if (Context != null)
                UpdateName();
            base.GlobalMapStateOnChange();

            // Controller can be null while the view is not yet attached; the drag camera is handed
            // over only once one exists, and is never cleared here.
            if (Controller != null)
                TowersClanImageClickHandler.DragCamera = Controller.DraggableCamera;
        }

        /// <summary>
        /// The base start runs first so the click handler is wired on an initialised view.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            InitClickHandler(TowersClanImageClickHandler);
        }
    }
}
