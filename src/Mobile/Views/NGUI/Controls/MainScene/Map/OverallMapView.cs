/*
 * Abstract base for global map items placed at the center of their grid cell. It uses the full
 * cell size on the normal map and MapTowerCellSize in towers mode. Bind listens to both the global
 * map mode and the item's position and repositions the item when either changes. A second click
 * handler serves the towers image, and both handlers get the controller's drag camera. A click
 * opens the item's menu and scrolls the map to its position.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map
{
    public abstract class OverallMapView<TContext>: NGUIGlobalMapItemView<TContext>
        where TContext: GlobalMapItemContext, IContext

    {
        public DragHandler TowersImageClickHandler;

        public override UnityEngine.Vector2 ImageSize
        {
            get
            {
                return ImageRenderer != null ? ImageRenderer.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2;

            }
        }

        private static bool IsTowersMode
        {
            // Read from the main scene manager on every access, so it always reflects the current
            // mode.
            get { return AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.Value == BaseGlobalMapContext.GlobalMapStates.Towers; }
        }

        protected override void Start()
        {
            base.Start();

            InitClickHandler(TowersImageClickHandler);
        }

        protected override void Bind()
        {
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
            Context.Position.OnChange += GlobalMapStateOnChange;
            GlobalMapStateOnChange();
        }

        protected override void Unbind()
        {
            if (AppViewModel<MainSceneManager>.Impl.IsInitialized)
            {
                AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange; // it could be already deinitialized on exit
            }
            Context.Position.OnChange -= GlobalMapStateOnChange;
        }

        protected virtual void GlobalMapStateOnChange()
        {
            if (Context != null)
            {
                // The cell size is CellSize (300 by default) on the normal map and
                // MapTowerCellSize (10 with the defaults) in towers mode.
                UpdatePosition(Context.Position, !IsTowersMode ? GlobalMapUtils.CellSize : GlobalMapUtils.MapTowerCellSize);
            }

            // Positioning still runs when there is no controller; only the drag camera assignment
            // is skipped.
            if (Controller == null) return;

            ImageClickHandler.DragCamera = Controller.DraggableCamera;
            TowersImageClickHandler.DragCamera = Controller.DraggableCamera;
        }

        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            // A half-cell offset centers the item in its cell with no jitter; pos (3, 4), origin
            // (0, 0) and cell 300 give x 1050 and z 1350.
            Main.localPosition = GlobalMapUtils.Instance.ConvertToRealPositionVirtual(pos, cellSize, new UnityEngine.Vector2(cellSize * 0.5f, cellSize * 0.5f));
        }
        protected override void ImageClickHandlerOnClickEvent()
        {
            base.ImageClickHandlerOnClickEvent();

            if (Context == null) return;

            var context = Context;
            context.OpenMenu();
            // Scrolls to the map position with no extra local offset.
            Controller.MoveScrollViewToPos(Context.Position, UnityEngine.Vector3.zero);
        }
    }
}
