/*
 * Disables gently by switching only the Camera component off and on, leaving the GameObject
 * active, and records the current state in GentlyDisabled.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
	[RequireComponent(typeof(Camera))]
	public class LayerCameraGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		private Camera _camera;

		private Camera Camera
		{
			get { return _camera ?? (_camera = GetComponent<Camera>()); }
		}

		public bool GentlyDisabled { get; private set; }

		public void EnableGently()
		{
			GentlyDisabled = false;
			Camera.enabled = true;
		}

		public void DisableGently()
		{
			GentlyDisabled = true;
			Camera.enabled = false;
		}
	}
}
