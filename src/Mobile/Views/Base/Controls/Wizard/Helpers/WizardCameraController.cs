/*
 * Keeps this object at the origin, or moves it to FormCamera's position after a form animation
 * finishes while a forms chain is open. The event is subscribed only when a CameraController is
 * set and form animation is enabled in the app settings.
 */
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public class WizardCameraController : MonoBehaviour
	{
		public AnimationFormController CameraController;

		public Camera FormCamera;

		private void Start()
		{
			transform.position = Vector3.zero;
			if (CameraController != null && SingletonBehavior<AppView>.Instance.Settings.EnableFormAnimation)
			{
				CameraController.MovingCompleted += ChangePosition;
			}
		}

		private void OnDestroy()
		{
			if (CameraController != null)
			{
				CameraController.MovingCompleted -= ChangePosition;
			}
		}

		private void ChangePosition()
		{
			if (FormCamera != null)
			{
				transform.position = !Assets.Core.ViewModel.AppViewModel.Forms.FormsChainOpened ? Vector3.zero : FormCamera.transform.position;
			}
		}
	}
}
