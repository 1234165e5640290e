/*
 * Sector view that registers itself as MainSceneView.Modules.Sector and takes its
 * NordsSectorContext from the main scene manager. In Start it hands each child
 * NordsSectorBuildingView the slot context for its SlotId and acts as their ISectorManager. It
 * also hides and shows the sector gently by fading the panel and toggling the drag camera object.
 * It can tween the camera to a slot, raising OnMovingFinished with that slot's building object
 * when the tween ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Sector;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using Assets.Mobile.Views.Nords.Controls.MainScene.Sector.Buildings;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Sector
{
	public partial class NordsSectorView : BaseView, IGentlyDisabler, ISectorManager
	{
		public SectorCameraDynamicConstrain CameraConstrainControl;
		public CameraZoom CameraZoom;
		public DragCamera DragCamera;
		/// <summary>
		/// Extra gap passed to ScreenManager.CalculateMaxZoom together with the sector size and the
		/// top and bottom constraints.
		/// </summary>
		public float AllowedCameraGap = 200f;

		private NordsSectorBuildingView[] _views;
		private UIPanel _sectorPanel;

		IDraggableCamera ISectorManager.DragCamera { get { return DragCamera; } } 
		/// <summary>
		/// Returns null, so building views get no detail templates from this manager.
		/// </summary>
		ReadOnlyCollection<GameObject> ISectorManager.BuildingDetailsTemplates { get { return null; } }

		bool ISectorManager.AnimationEnabled { get { return Context != null && Context.AnimationEnabled.Value; } }

		protected UIPanel SectorPanel
		{
			get { return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>()); }
		}

		public NordsSectorContext Context { get; private set; }
		public event Action<GameObject> OnMovingFinished;
		public event Action ContextSet;

		protected override void Awake()
		{
			MainSceneView.Modules.Sector = this;
			// Context must exist before base.Awake and before Start indexes it by slot id; a
			// sector context of another type makes the cast null and Awake throws.
			Context = AppViewModel<MainSceneManager>.Impl.Context.Sector as NordsSectorContext;
			base.Context = Context;

			if (Context == null) throw new InvalidOperationException();

			// ContextSet fires only here; listeners that subscribe later must check Context
			// themselves, as NordsSectorMoveSimpleClient does.
			if (ContextSet != null)
				ContextSet();

			base.Awake();
		}

		protected void Start()
		{
			// Children are collected once; views added afterwards are neither bound nor found by
			// InitMovingToTarget.
			_views = GetComponentsInChildren<NordsSectorBuildingView>();

			foreach (var view in _views)
			{
				view.SetContext(Context[view.SlotId], this);
			}
			CameraZoom.MaxZoom = ScreenManager.CalculateMaxZoom(CameraConstrainControl.SectorSize, CameraConstrainControl.TopConstrain, CameraConstrainControl.BottomConstrain, AllowedCameraGap);
		}

		protected override void OnDestroy()
		{
			MainSceneView.Modules.Sector = null;
			base.OnDestroy();
		}

		#region IGentlyDisable

		/// <summary>
		/// True while the camera is inactive, which is when the sector is hidden.
		/// </summary>
		public bool GentlyDisabled { get{return !DragCamera.draggableCamera.gameObject.activeSelf;} }
		
		public void EnableGently()
		{
			SectorPanel.alpha = 1;
			DragCamera.draggableCamera.gameObject.SetActive(true);
			base.Context.Enable();
		}
		
		public void DisableGently()
		{
			// Hiding sets alpha to 0 and deactivates the camera object instead of disabling this
			// component; GentlyDisabled reads that object's active flag.
			SectorPanel.alpha = 0;
			DragCamera.draggableCamera.gameObject.SetActive(false);
			base.Context.Disable();
		}

		#endregion

		public void InitMovingToTarget(int targetSlotId)
		{
			// An unknown slot id does nothing at all, not even hiding selectors.
			var target = _views.FirstOrDefault(v => v.SlotId == targetSlotId);
			if (target != null)
			{
				Context.HideAllSelectors();

				// The target's world position is converted into the camera parent's local space,
				// and the camera's own local z is kept so only x and y change.
				Vector4 temp = DragCamera.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(target.transform.position);
				temp.z = DragCamera.transform.localPosition.z;
				// On completion the context is told first, then listeners receive the target's
				// building object, so that view's Building must be loaded by then.
				DragCamera.MoveCameraWithTweener(temp, () =>
				{
					Context.OnSectorMoveFinished();
					if (OnMovingFinished != null)
						OnMovingFinished(target.Building.gameObject);
				}, false, 1f);
			}
		}
	}
}
