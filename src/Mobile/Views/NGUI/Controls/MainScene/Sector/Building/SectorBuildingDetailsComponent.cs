/*
 * Connects a sector building's colliders, click handler and drag handlers to the sector view.
 * SetColliderDimensions pushes one size to the 3D collider, the 2D collider and the click handler.
 * UpdateDragCamera stores the camera and gives it to every non-null drag handler. When
 * ClickerLoader finishes loading, the loaded object's PressHandler becomes Clicker and its
 * DragHandler joins DraggableHandlers, then the stored camera is applied again so the late handler
 * gets the same camera as the others.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using UnityEngine;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using Assets.Core.Views.Base.Common.Managing;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Sector.Building
{
	/// <summary>
	/// NGUI implementation of ISectorBuildingDetailsComponent
	/// </summary>
	public class SectorBuildingDetailsComponent : MonoBehaviour, ISectorBuildingDetailsComponent
	{
		[SerializeField]
		protected BoxCollider Collider;

		[SerializeField]
		protected BoxCollider2D Collider2D;

		public DragHandler ColliderClick;
		public Transform ShiftingObject;
		public PressHandler Clicker;
		public ModuleLoader ClickerLoader;

		public List<DragHandler> DraggableHandlers;

		private IDraggableCamera _sectorCamera;

		protected void Awake()
		{
			if (ClickerLoader)
			{
				ClickerLoader.ModuleLoaded += OnLoadClicker;
			}
		}

		protected void OnDestoy()
		{
			if (ClickerLoader)
			{
				ClickerLoader.ModuleLoaded -= OnLoadClicker;
			}
		}

		/// <summary>
		/// The loaded instance may have no DragHandler, so a null can be added to the list here;
		/// SetDragCamera skips nulls.
		/// </summary>
		private void OnLoadClicker()
		{
			if (!ClickerLoader || !ClickerLoader.Instance)
			{
				return;
			}

			var go = ClickerLoader.Instance;
			Clicker = go.GetComponent<PressHandler>();

			var h = go.GetComponent<DragHandler>();
			DraggableHandlers.Add(h);

			UpdateDragCamera(_sectorCamera);
		}

		public IDragHandler GetColliderClick()
		{
			return ColliderClick;
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public void UpdateOffset(Vector3 offset)
		{
			if (ShiftingObject != null)
			{
				ShiftingObject.transform.localPosition = offset;
			}
		}

		/// <summary>
		/// The 2D collider takes the Vector3 without its z, and the click handler gets truncated
		/// ints, e.g. 120.7 x 64.2 becomes 120 x 64.
		/// </summary>
		public void SetColliderDimensions(Vector3 size)
		{
			if (Collider)
			{
				Collider.size = size;
			}

			if (Collider2D)
			{
				Collider2D.size = size;	
			}

			if (ColliderClick)
			{
				ColliderClick.SetDimensions((int)size.x, (int)size.y);
			}
		}

		public void UpdateDragCamera(IDraggableCamera sectorCamera)
		{
			SetDragCamera(sectorCamera);
		}

		private void SetDragCamera(IDraggableCamera targetCamera)
		{
			// Stored before the empty-list check so that a clicker loaded later still receives
			// this camera.
			_sectorCamera = targetCamera;
			if (DraggableHandlers == null || DraggableHandlers.Count <= 0)
			{
				return;
			}
			
			IEnumerable<DragHandler> draggers = DraggableHandlers.Where(h => h != null);
			foreach (var scroller in draggers)
			{
				scroller.DragCamera = targetCamera;
			}
		}
	}
}
