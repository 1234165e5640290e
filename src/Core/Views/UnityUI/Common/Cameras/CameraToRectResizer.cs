/*
 * Fits a drag camera's viewport to the strip of a form rect covered by a crop rect, and places the
 * camera over a root rect sized like the form. Start copies the form size onto CameraRoot, waits
 * for end of frame, runs Execute with positioning and only then sets Initialized. Later layout
 * calls reach InternalExecute, which reruns Execute and shifts the camera by how much the
 * orthographic size changed since the last SaveData.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public class CameraToRectResizer : UIBehaviour, ILayoutController, ILayoutGroup
	{
		public UUIDragCamera DragCamera;
		public RectTransform CameraRoot;
		public RectTransform FormRect;
		public RectTransform CropRect;

		/// <summary>
		/// Orthographic size recorded by SaveData after each positioning, used by
		/// CompensateCameraPosition.
		/// </summary>
		private float _cameraSize;

		public bool Initialized { get; private set; }

		/// <summary>
		/// DragCamera is not checked here; Awake already throws if it is missing.
		/// </summary>
		public bool IsInaccessible => !CropRect || !FormRect || !CameraRoot;

		private Vector2 GetActualSize()
		{
			Vector2 size;
			// Scaled size, e.g. height 1000 at scale 0.5 gives 500.
			size.x = FormRect.rect.width * FormRect.localScale.x;
			size.y = FormRect.rect.height * FormRect.localScale.y;

			return size;
		}

		public void ResetExternally()
		{
			ProcessCameraPosition();
		}

		private void Execute(bool processCameraPosition = false)
		{
			if (IsInaccessible)
			{
				Debug.LogWarning($"{name}. CameraToRectResizer. Some required components are missing.");
				return;
			}

			CopyCanvasSize();

			var formWorldCorners = new Vector3[4];
			var cropWorldCorners = new Vector3[4];

			FormRect.GetWorldCorners(formWorldCorners);
			CropRect.GetWorldCorners(cropWorldCorners);

			// Guards the divisions below against zero scale and an unsized root.
			if (FormRect.localScale[0] > 0f && CameraRoot.rect.height > 0f)
			{
				// Calculating relative offset

				var diff = formWorldCorners[0].y - cropWorldCorners[0].y;
				// Gap between bottom edges as a fraction of form height, e.g. form height 1000 at
				// scale 1 with the crop bottom 200 higher gives 0.2; a crop height of 600 then
				// yields viewport (0, 0.2, 1, 0.6).
				var offset = Mathf.Abs(diff / FormRect.rect.height / FormRect.localScale[0]);

				// Calculating relative crop height

				var cropHeight = CropRect.rect.height / FormRect.rect.height;

				// Apply to camera's viewport
				DragCamera.Camera.rect = new Rect(0f, offset, 1f, cropHeight);
				// Half the visible height, e.g. 1000 / 2 * 0.6 = 300.
				DragCamera.Camera.orthographicSize = ((GetActualSize().y / 2f) * DragCamera.Camera.rect.height);
			}

			if (processCameraPosition)
			{
				ProcessCameraPosition();
			}
		}

		private void ProcessCameraPosition()
		{
			DragCamera.StopMoving(true);

			var pos = CameraRoot.position;
			// A full-height viewport keeps the root y; e.g. y 0, sign -1, actual height 1000 and
			// viewport height 0.6 give 0 + (-500 * 0.4 * 1) = -200.
			if (DragCamera.Camera.rect.height < 1f)
			{
				var height = DragCamera.Camera.rect.height;
				var sign = DragCamera.Sign;
				pos.y = (pos.y * (2f - height)) + ((pos.y * sign - GetActualSize().y / 2f) * (1f - height) * -sign);
			}

			pos.z -= 100f;

			DragCamera.Camera.transform.position = pos;

			SaveData();
		}

		private void InternalExecute()
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			// Until Start finishes, a full positioning is done instead of a compensation.
			if (Initialized)
			{
				CompensateCameraPosition();
			}
			else
			{
				Execute(true);
			}
		}

		private void CompensateCameraPosition(bool processCameraPosition = false)
		{
			DragCamera.StopMoving(true);
			Execute(processCameraPosition);

			var pos = DragCamera.Camera.transform.position;
			// E.g. saved size 300, new size 250, sign -1 moves y by -50.
			pos.y += (_cameraSize - DragCamera.Camera.orthographicSize) * DragCamera.Sign;
			DragCamera.Camera.transform.position = pos;

			SaveData();
		}

		private void CopyCanvasSize()
		{
			// A zero-sized form, as before its first layout, leaves the root as it is.
			if (FormRect.rect.size != Vector2.zero)
			{
				CameraRoot.localScale = FormRect.localScale;
				CameraRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, FormRect.rect.width);
				CameraRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, FormRect.rect.height);
			}
		}

		private void SaveData()
		{
			_cameraSize = DragCamera.Camera.orthographicSize;
		}

		protected override void Awake()
		{
			if (DragCamera == null)
			{
				throw new System.NullReferenceException($"{name}.CameraToRectResizer. DragCamera missing.");
			}
		}

		protected virtual System.Collections.IEnumerator Start()
		{
			CopyCanvasSize();
			// For some reason after setting the sizes in the same Start method - they are incorrect on mobile
			yield return new WaitForEndOfFrame();
			Execute(true);

			Initialized = true;
		}

		[ContextMenu("Execute")]
		public void DoExecute()
		{
			if (CameraRoot && FormRect)
			{
				CameraRoot.localScale = FormRect.localScale;
			}

			Execute(true);
		}

		public void SetLayoutHorizontal()
		{
			InternalExecute();
		}

		public void SetLayoutVertical()
		{
			InternalExecute();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			SetDirty();
		}

		protected void SetDirty()
		{
			if (!IsActive())
			{
				return;
			}

			// Marks CropRect, not this rect, for the rebuild.
			LayoutRebuilder.MarkLayoutForRebuild(CropRect);
		}
	}
}
