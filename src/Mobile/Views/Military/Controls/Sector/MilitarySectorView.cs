/*
 * Sector scene view. On Awake it registers its camera provider and itself as the main scene's
 * sector module, takes the sector context from the main scene manager and dispatches
 * SectorSceneLoading, which makes the loading views above destroy themselves. Start binds each
 * child building view to the context entry for its slot. Gentle disabling switches off the camera,
 * weather, pointer and context without deactivating the object. InitMovingToTarget tweens the
 * camera to a building, reports the move to the context and can place a pointer on the building.
 * Dragging the camera counts as a new move and removes the pointer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Cameras;
using Assets.Core.Views.UnityUI.Common.Camera;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.Sector
{
    public class MilitarySectorView : BaseView, IGentlyDisabler, ISectorManager
    {
        public UniversalCamera3D SectorCamera;
        public WeatherControl SectorWeatherControl;
        public UniversalCameraProvider CameraProvider;
        public GameObject BuildingPointerTemplate;
        /// <summary>
        /// At most one pointer exists. A new pointer, a camera drag or a gentle disable destroys
        /// the previous one.
        /// </summary>
        private GameObject _pointerInstance;

        private UUISectorBuildingView[] _views;

        /// <summary>
        /// Remembered so that a gentle disable made while the object was inactive can be applied
        /// again in OnEnabled.
        /// </summary>
        public bool GentlyDisabled { get; private set; }
        public MilitarySectorContext Context { get; private set; }

        #region ISectorManager

        /// <summary>
        /// These three members are stubs. Read through ISectorManager, BuildingDetailsTemplates
        /// gives null, and SectorSize and SlotsOffset throw NotSupportedException.
        /// </summary>
        ReadOnlyCollection<GameObject> ISectorManager.BuildingDetailsTemplates { get { return null; } }
        Vector2 ISectorManager.SectorSize { get { throw new NotSupportedException();  } }
        Vector2 ISectorManager.SlotsOffset { get { throw new NotSupportedException(); } }
        bool ISectorManager.AnimationEnabled
        {
            // Reports false while there is no context, instead of failing.
            get{ return Context != null && Context.AnimationEnabled.Value; }
        }
        #endregion

        #region MonoBehaviours

        protected override void Awake()
        {
            UUIGlobalCameraProvider.SetSetorCameraProvider(CameraProvider);
            MainSceneView.Modules.Sector = this;
            // Both the typed Context and the base Context are set before base.Awake runs. The
            // as-cast leaves them null if the main scene's sector context is another type.
            base.Context = Context = AppViewModel<MainSceneManager>.Impl.Context.Sector as MilitarySectorContext;
            base.Awake();
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.SectorSceneLoading);
        }

        protected void Start()
        {
            _views = GetComponentsInChildren<UUISectorBuildingView>();
            foreach (var view in _views)
                view.SetContext(Context[view.SlotId], this);
        }


        protected override void OnEnabled()
        {
            base.OnEnabled();
            // A gentle disable made while the object was inactive is applied now.
            if (GentlyDisabled)
                DisableGently();
            if (SectorCamera != null)
                SectorCamera.OnCameraDrag += ProcessCameraDrag;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            if (SectorCamera != null)
                SectorCamera.OnCameraDrag -= ProcessCameraDrag;
        }

        #endregion

        public void EnableGently()
        {
            GentlyDisabled = false;
            DragCamera.GetCamera().enabled = true;
            SectorWeatherControl.enabled = true;
            // The camera and weather are switched on and the flag is cleared even while the object
            // is inactive, but the context is enabled only when the object is active.
            if(!gameObject.activeSelf)
                return;
            base.Context.Enable();
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            DragCamera.GetCamera().enabled = false;
            SectorWeatherControl.enabled = false;
            // When the object is inactive, the pointer and context are left alone. OnEnabled calls
            // this method again because GentlyDisabled stays true.
            if (!gameObject.activeSelf)
                return;
            if (_pointerInstance != null)
            {
                DestroyImmediate(_pointerInstance);
            }
            base.Context.Disable();
        }

        public void InitMovingToTarget(int slotId, Action callback = null, bool needPointer = true, bool tweenZoom = false, float targetZoom = 1)
        {
            // If no building view has that slot, target is null and the other overload does
            // nothing.
            var target = _views.FirstOrDefault(v => v.SlotId == slotId);
            InitMovingToTarget(target, callback, needPointer, tweenZoom, targetZoom);
        }

        public void InitMovingToTarget(UUISectorBuildingView target, Action callback = null, bool needPointer = true, bool tweenZoom = false, float targetZoom = 1)
        {
            if (target != null)
            {
                Context.OnSectorMoveStarted();
                // Context.OnSectorMoveStarted is called before the tween. When the tween ends, the
                // caller's callback runs first, then OnSectorMoveFinished with the slot, then the
                // pointer is placed if needPointer is set.
                DragCamera.MoveCameraWithTweener(target.transform.position, () =>
                {
                    if (callback != null)
                        callback();
                    Context.OnSectorMoveFinished(target.SlotId);
                    if (needPointer)
                        AddAndSetupPointer(target.transform);
                }, tweenZoom, targetZoom);
            }
        }

        private void ProcessCameraDrag()
        {
            // A user drag is reported to the context as a new move start, and the pointer from an
            // earlier move is removed.
            Context.OnSectorMoveStarted();
            if (_pointerInstance != null)
            {
                DestroyImmediate(_pointerInstance);
            }
        }

        private void AddAndSetupPointer(Transform target)
        {
            if(BuildingPointerTemplate == null)
                return;
            // The pointer goes at the centre of the first BoxCollider among the target's children,
            // in that collider's local space. Without a collider, nothing is created and any
            // existing pointer stays.
            var childCollider = target.GetComponentInChildren<BoxCollider>();
            if (childCollider != null)
            {
                if (_pointerInstance != null)
                    DestroyImmediate(_pointerInstance);
                _pointerInstance = Instantiate(BuildingPointerTemplate);
                _pointerInstance.transform.SetParent(childCollider.transform, false);
                _pointerInstance.transform.localPosition = childCollider.center;
            }
        }

        public IDraggableCamera DragCamera
        {
            get { return SectorCamera; }
        }
    }
}
