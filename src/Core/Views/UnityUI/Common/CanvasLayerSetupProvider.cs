/*
 * Gives a canvas the layer camera chosen by its parent's layer, in Awake or Start as
 * CanvasSetupMethod selects. SetupCanvas first lets an ICanvasLayerSetupProviderHandler on the
 * same object prepare the canvas, then optionally copies the main root size into the CanvasScaler
 * reference resolution, then sets the world camera.
 */
using Assets.Core.ViewModel;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common
{

	[RequireComponent(typeof(Canvas))]
	public class CanvasLayerSetupProvider : MonoBehaviour
	{
		public enum SetupMethod
		{
			OnAwake,
			Start
		}

		public bool UseRootResolution = true;
		public SetupMethod CanvasSetupMethod = SetupMethod.Start;

		protected void Awake()
		{
			if (CanvasSetupMethod == SetupMethod.OnAwake)
			{
				// Without a parent nothing is set up; SetupCanvas can still be called directly.
				if (gameObject.transform.parent != null)
				{
					SetupCanvas(AppViewModel.Layers.GetLayerCamera(gameObject.transform.parent.gameObject.layer));
				}
			}
		}

		protected void Start()
		{
			if (CanvasSetupMethod == SetupMethod.Start)
			{
				if (gameObject.transform.parent != null)
				{
					SetupCanvas(AppViewModel.Layers.GetLayerCamera(gameObject.transform.parent.gameObject.layer));
				}
			}
		}

		public void SetupCanvas(UnityEngine.Camera canvasCamera)
		{
			// GetComponent returns only the first handler found.
			var handler = GetComponent<ICanvasLayerSetupProviderHandler>();
			if (handler != null)
			{
				handler.StartSetupCanvas();
			}

			var canvasScaler = GetComponent<CanvasScaler>();
			if (canvasScaler && UseRootResolution)
			{
				canvasScaler.referenceResolution = AppViewModel.Layers.GetMainRootSize();
			}

			var canvas = GetComponent<Canvas>();
			if (canvas)
			{
				canvas.worldCamera = canvasCamera;
			}
		}
	}
}
