/*
 * Sets the canvas render mode and optionally moves it to ResetPosition, once only: from Awake or
 * from StartSetupCanvas, whichever runs first, since _isDone blocks the second call.
 */
using UnityEngine;


namespace Assets.Core.Views.UnityUI.Common
{
	public class CanvasModeSwitcher : MonoBehaviour, ICanvasLayerSetupProviderHandler
	{
		public Canvas Canvas;
		public RenderMode Mode = RenderMode.WorldSpace;
		public bool NeedResetPosition = true;
		public Vector3 ResetPosition = new Vector3(0f, 0f, 0f);

		private bool _isDone;

		protected void Awake()
		{
			SwitchMode();
		}

		private void SwitchMode()
		{
			if (_isDone)
			{
				return;
			}

			Canvas.renderMode = Mode;

			if (NeedResetPosition)
			{
				var rectTransform = GetComponent<RectTransform>();
				rectTransform.position = ResetPosition;
			}

			_isDone = true;
		}

		public void StartSetupCanvas()
		{
			SwitchMode();
		}
	}
}
