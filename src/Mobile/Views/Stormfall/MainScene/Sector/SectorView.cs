/*
 * Hosts the sector. In Awake it registers its SectorBinding with MainSceneView.Modules and takes
 * the sector context from the main scene manager, and SectorBinding reads that context when it
 * binds. A gentle disable hides the sector by setting the panel alpha to zero, deactivating the
 * camera object and disabling the context, while this object stays active. The gentle-disable flag
 * is reapplied by OnEnabled. Start caps the camera zoom from the sector size, and
 * InitMovingToTarget tweens the drag camera to a slot and reports the building found there.
 */
#region Using

using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Sector;
using Assets.Mobile.Views.NGUI.Extensions.Cameras;
using Assets.Mobile.Views.Stormfall.MainScene.Sector.Building;
using Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Sector;
using UnityEngine;

#endregion

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector
{
	[RequireComponent(typeof(UIPanel))]
	public class SectorView : BaseView, IGentlyDisabler
	{
		#region Public events

		public event Action<GameObject> OnMovingFinished;

		#endregion

		#region Public Properties
		public StormfallSectorContext Context { get; private set; }

		public CameraZoom SectorCamera;

		public SectorCameraDynamicConstrain CameraConstrainControl;

		public SectorBinding Sector;

		public DragCamera DragCamera;

		public float AllowedCameraGap = 200;

		public bool GentlyDisabled { get; private set; }
		#endregion

		public sealed override bool HoldsContext
		{
			get { return false; }
		}

		private UIPanel _sectorPanel;
		protected UIPanel SectorPanel
		{
			get { return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>()); }
		}

		private GameObject _sectorCameraObject;
		protected GameObject SectorCameraObject
		{
			get { return _sectorCameraObject ?? (_sectorCameraObject = SectorCamera.gameObject); }
		}

		#region Lifecycle
		protected override void Awake()
		{
			MainSceneView.Modules.Sector = Sector;
			// The cast gives null when the sector context is not a StormfallSectorContext, and
			// SectorBinding.Bind then throws.
			Context = AppViewModel<MainSceneManager>.Impl.Context.Sector as StormfallSectorContext;
			base.Context = Context;
			base.Awake();
		}

		protected override void OnEnabled()
		{
			// A gentle disable made before the object was deactivated survives re-enabling and is
			// applied again; an undisabled view restores itself.
			if (!GentlyDisabled)
			{
				EnableGently();
			}
			else
			{
				DisableGently();
			}
		}

		public void EnableGently()
		{
			GentlyDisabled = false;
			// The flag is recorded even while the object is inactive, so OnEnabled can apply it
			// later.
			if (!gameObject.activeSelf) return;
			SectorPanel.alpha = 1f;
			SectorCameraObject.SetActive(true);
			base.Context.Enable();
		}

		public void DisableGently()
		{
			GentlyDisabled = true;
			if (!gameObject.activeSelf) return;
			SectorPanel.alpha = 0f;
			SectorCameraObject.SetActive(false);
			base.Context.Disable();
		}
		protected void Start()
		{
			// Runs after every Awake, so the sector widget and the constraint values are
			// available.
			SectorCamera.MaxZoom = ScreenManager.CalculateMaxZoom(Sector.SectorSize, CameraConstrainControl.TopConstrain, CameraConstrainControl.BottomConstrain, AllowedCameraGap);
		}

		protected override void OnDestroy()
		{
			MainSceneView.Modules.Sector = null;
			base.OnDestroy();
		}
		#endregion

		public void InitMovingToTarget(SectorSlotPos slotPos, int slotId)
		{
			// The view whose bound building sits in this slot, or null when there is none.
			var building = Sector.GetView(v => v.BaseContext.Context.Value.Slot.Value.SlotId == slotId);
			Context.HideAllSelectors();
			// Subtracting half the sector size moves the slot coordinate to an origin at the
			// sector's centre. Slot (1500, 900) in a 2048 by 1536 sector gives (476, 132, 0).
			var movingPosition = new Vector3(slotPos.X - (Sector.SectorSize.x / 2),slotPos.Y - (Sector.SectorSize.y / 2));
			// On completion the context is notified first, then the subscribers, who receive the
			// building's GameObject or null.
			DragCamera.MoveCameraWithTweener(movingPosition, () =>
			{
				Context.OnSectorMoveFinished();
				if (OnMovingFinished != null)
				{
					OnMovingFinished(building != null ? building.Building.gameObject : null);
				}
			}, false, 1f);
		}
	}
}
