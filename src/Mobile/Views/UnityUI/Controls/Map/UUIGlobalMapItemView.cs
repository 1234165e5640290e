/*
 * Base view for one global map item. Initialize gives it the controller and map builder. Once a
 * context is bound, the view follows the context's position, places itself at the builder's world
 * position and keeps the tile under it reserved in the builder. Hiding the view releases that tile
 * and showing it reserves it again. Clicking the image opens the item's menu and asks the
 * controller to move the camera to the item.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Core.Views.UnityUI.Common.Buttons;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public abstract class UUIGlobalMapItemView<TContext> : GlobalMapItemBaseView<TContext>
        where TContext : GlobalMapItemContext
    {
	    public ButtonPressHsv ImageClickHandler;

	    protected GlobalMapBuilder MapBuilder;
        /// <summary>
        /// Position currently reserved in the builder; UpdatePosition, OnEnable and OnDisable all
        /// work from it.
        /// </summary>
        MapPosStruct _oldPos;

        protected override int CellSize
        {
            get { return 0; }
        }

        public void Initialize(IGlobalMapItemsController controller, GlobalMapBuilder mapBuilder)
        {
            Initialize(controller);
            MapBuilder = mapBuilder;
        }

        public override void EnableSmooth()
		{
			gameObject.SetActive(true);
		}

		public override void DisableSmooth()
		{
			gameObject.SetActive(false);
		}

		public void UpdateName()
		{
		}

		private void Start()
		{
			InitClickHandler(ImageClickHandler);
		}


        protected override void OnEnable()
        {
            if (MapBuilder != null)
            {
                RemoveGroundTile(_oldPos);
            }

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (MapBuilder != null)
            {
                AddGroundTile(_oldPos);
            }

            base.OnDisable();
        }

	    protected override void Bind()
	    {
            Context.Position.OnChange += UpdatePosition;
		    UpdatePosition();
		}

	    protected override void Unbind()
	    {
            Context.Position.OnChange -= UpdatePosition;
		}

        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            // Uses MapBuilder with no null check, so Initialize with the builder has to run before
            // the context is bound.
            Main.localPosition = MapBuilder.GetWorldPossition(pos);
        }

        protected override void UpdatePositionBySizeOnChange()
        {
            if (Context == null) return;
            UpdatePosition(Context.Position.Value);
        }

        protected override void ImageClickHandlerOnClickEvent()
        {
            if (Context == null) return;
            MoveCallback();
            if (Controller != null && Holder != null)
                Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition, null);
        }

        protected virtual void RemoveGroundTile(MapPosStruct mapPos)
        {
            MapBuilder.AddReserved(mapPos);
        }

        protected virtual void AddGroundTile(MapPosStruct mapPos)
        {
            MapBuilder.RemoveReserved(mapPos);
        }

        void MoveCallback()
        {
            if (Context != null) Context.OpenMenu();
        }

        void UpdatePosition()
        {
            var mapPos = Context.Position.Value;
            UpdatePosition(mapPos);
            if (MapBuilder != null)
            {
                // The old tile is released before the new one is reserved. When the position
                // hasn't changed, the sequence ends with AddReserved and the tile stays reserved.
                AddGroundTile(_oldPos);
                RemoveGroundTile(mapPos);
            }

            _oldPos = mapPos;
        }

        void InitClickHandler(ButtonPressHsv handler)
        {
            // Without a handler the item simply isn't clickable.
            if (handler == null)
                return;
            handler.Clicked += ImageClickHandlerOnClickEvent;
        }
    }
}
