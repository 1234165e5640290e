/*
 * Each time the component is enabled, sets the camera's depth to the depth of the camera
 * registered for BasicLayer plus DepthOffset, which fixes its draw order relative to that layer.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Cameras
{
	public class CameraDepthSetter : MonoBehaviour 
	{
		public Camera Camera;
		public LayerId BasicLayer;
		public float DepthOffset;

		protected virtual void OnEnable()
		{
			// Falls back to a Camera on the same object; if there is none, depth is left
			// unchanged.
			if (Camera == null)
			{
				Camera = GetComponent<Camera>();
			}

			if (Camera == null)
			{
				return;
			}

			Camera.depth = GetDefaultDepth() + DepthOffset;
		}

		private float GetDefaultDepth()
		{
			var layerCamera = AppViewModel.Layers.GetLayerCamera(BasicLayer);
			// If no layer camera is found, the base is 0 and the depth becomes just DepthOffset.
			return layerCamera ? layerCamera.depth : 0;
		}
	}
}
