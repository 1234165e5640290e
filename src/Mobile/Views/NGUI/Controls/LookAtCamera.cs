/*
 * Makes this object copy the rotation of a camera found by name, so it keeps the same orientation
 * as that camera. If no camera has that name at Start, Update does nothing.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class LookAtCamera : MonoBehaviour
	{
		public Camera Target;

		public string WorldCameraName;

		protected void Start()
		{
			this.Target = Camera.allCameras.FirstOrDefault(camera1 => camera1.name == WorldCameraName);
		}

		protected void Update()
		{
			if (!Target)
			{
				return;
			}
			gameObject.transform.eulerAngles = Target.transform.eulerAngles;
		}
	}
}
