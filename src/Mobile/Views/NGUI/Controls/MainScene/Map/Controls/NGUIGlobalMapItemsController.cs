/*
 * Generic NGUI controller for global map item views. It gives those views its inspector settings:
 * the fade duration, the zoom camera, and the drag camera taken from the scroll view controller.
 * It also scrolls the map to a cell by converting the cell to a scroll view position, adding an
 * offset and tweening the camera there.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Cameras;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls
{
    public abstract class NGUIGlobalMapItemsController<TView, TContext> : GlobalMapItemsBaseController<TView, TContext> 
        where TView : NGUIGlobalMapItemView<TContext> 
        where TContext : GlobalMapItemContext
    {
        public TweenPosition Tween;
        public GlobalMapScrollViewController ViewController;
        #region Unity Configuration

        [SerializeField]
        private float _itemShowDuration = 1f;

        [SerializeField]
        private CameraZoom _currentCamera;

        #endregion

        public override float ItemShowDuration
        {
            get { return _itemShowDuration; }
        }

        public override ICameraZoom CurrentCameraZoom
        {
            get { return _currentCamera; }
        }

        public override IDraggableCamera DraggableCamera
        {
            // ViewController must be assigned, since its View is read directly.
            get { return ViewController.View; }
        }

        public override void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback)
        {
            var target = ViewController.MapPosToScrollViewPosVirtual(pos);
            ViewController.View.MoveCameraWithTweener(target + offset, callback, false, 1f);
        } 
    }
}
