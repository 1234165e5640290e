/*
 * Generic controller that ties global map item views to one serialized GlobalMapBuilder. Each view
 * is initialised with this controller and that builder, and the camera interfaces come from the
 * builder's scroll controller. Moving to a position converts it to world space at the builder's
 * scale and then tweens the camera there.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;

using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
	public abstract class UUIGlobalMapItemsController<TView, TContext> : GlobalMapItemsBaseController<TView, TContext>
	    where TView : UUIGlobalMapItemView<TContext>
        where TContext : GlobalMapItemContext
    {
		#region Editor

        [SerializeField]
		GlobalMapBuilder MapBuilder;

		#endregion
        
		public override IDraggableCamera DraggableCamera { get { return MapBuilder.Controller.View; } }

		protected override void InitializeView(TView view)
		{
			// Gives the view the builder it needs for positioning and tile reservation.
			view.Initialize(this, MapBuilder);
		}

        protected override void OnViewUpdated(TView created, TContext cx)
        {
            created.UpdateName();
        }

        public override ICameraZoom CurrentCameraZoom
        {
            get { return MapBuilder.Controller.ZommCamera; }
        }

		public override float ItemShowDuration { get { return 1f; } }

		public override void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback)
        {
            var moveTo = GlobalMapHelper.MapPosToRealPos(pos, MapBuilder.Scale);
            MapBuilder.Controller.View.MoveCameraWithTweener(moveTo, callback, false, 1);
        }
    }
}
