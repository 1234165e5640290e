/*
 * Every DeltaSeconds, scans the ReadableChatMessage items under ItemsContainer and invokes the
 * command of each item whose world position lies strictly inside Frame's rectangle.
 * ChatCameraSwipeController repoints ItemsContainer whenever the page changes.
 */
using Assets.Mobile.Views.Base.Controls;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class ChatMessagesReader : MonoBehaviour
	{
		public UIWidget Frame;
		public GameObject ItemsContainer;
		public float DeltaSeconds = 0.1f;
		private float _timeCounter;

		protected void Update()
		{
			if (!Frame || !ItemsContainer)
			{
				return;
			}
			_timeCounter += Time.deltaTime;
			// Subtracting keeps the interval steady. With a 0.15 s frame, the counter holds 0.05
			// after firing, and at most one scan runs per frame.
			if (_timeCounter >= DeltaSeconds)
			{
				_timeCounter -= DeltaSeconds;
				Execute();
			}
		}

		private void Execute()
		{
			var items = ItemsContainer.GetComponentsInChildren<ReadableChatMessage>();
			foreach (var item in items)
			{
				var position = item.transform.position;
				var corners = Frame.worldCorners;
				// worldCorners[0] is the bottom-left corner and [2] is the top-right corner.
				var inFrame = position.x > corners[0].x && position.x < corners[2].x && position.y > corners[0].y &&
				              position.y < corners[2].y;
				if (inFrame)
				{
					item.InvokeCommand();
				}
			}
		}
	}
}
