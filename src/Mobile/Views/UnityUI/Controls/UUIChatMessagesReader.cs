/*
 * Every TimeDelta seconds, finds each ReadableChatMessage under ItemsContainer whose position lies
 * inside the view rectangle of the orthographic DraggableCamera and calls its InvokeCommand. A
 * message that stays in view is invoked again on every tick.
 */
using Assets.Mobile.Views.Base.Controls;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls
{
	public class UUIChatMessagesReader: MonoBehaviour
	{
		public Camera DraggableCamera;
		public GameObject ItemsContainer;

		private float _time;
		public float TimeDelta = 1f;

		protected void Update()
		{
			_time += Time.deltaTime;
			if(_time >= TimeDelta)
			{
				// Subtracting instead of resetting keeps the overshoot: with TimeDelta 1, two
				// frames of 0.6 fire once and leave 0.2.
				_time -= TimeDelta;
				Execute();
			}
		}

		private void Execute()
		{
			if(ItemsContainer == null)
			{
				return;
			}

			Vector3 position = DraggableCamera.transform.position;
			float cameraOrthoSize = DraggableCamera.orthographicSize;
			// orthographicSize is half the view height, so size 5 with aspect 1.5 gives a half
			// width of 7.5.
			float cameraHalfWidth = cameraOrthoSize * DraggableCamera.aspect;

			ReadableChatMessage[] messages = ItemsContainer.GetComponentsInChildren<ReadableChatMessage>();
			foreach (var message in messages)
			{
				Vector3 objPosition = message.transform.position;
				bool isVisible = 
					objPosition.x > position.x - cameraHalfWidth && 
					objPosition.x < position.x + cameraHalfWidth && 
					objPosition.y > position.y - cameraOrthoSize && 
					objPosition.y < position.y + cameraOrthoSize;

				if(isVisible)
				{
					message.InvokeCommand();
				}
			}
		}
	}
}
