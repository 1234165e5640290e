/*
 * Wizard popup that marks a target object with a Pointer widget surrounded by a large
 * PointingShade. SetTarget may run before the popup opens, so target, position and scale are kept
 * in statics and copied in OnOpened; they are applied at once if an instance is open. HandleTarget
 * sizes the pointer to the target's UIWidget and anchors it there, or uses 200 by 200 at position
 * divided by scale for other objects. The shade is anchored around the pointer at 40 times that
 * size.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.Views.Base.Controls.Wizard;
using UnityEngine;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopup : Popup<WizardPopupContextStub<WizardStepUIState>>
	{
		/// <summary>
		/// Shade size factors: a 200 by 200 pointer gives an 8000 by 8000 shade, reaching 4000 past
		/// the pointer on each side.
		/// </summary>
		private const int WMultiplier = 40;
		private const int HMultiplier = 40;

		public override PopupType Type
		{
			get{return PopupType.WizardPopup;}
		}

		public UIWidget Pointer, PointingShade;
		public PlaySound Player;

		/// <summary>
		/// Only one open instance is tracked; OnClosed clears it along with the target, so a later
		/// SetTarget only stores pending values.
		/// </summary>
		private static NordsWizardPopup _instance;

		private static GameObject _target;
		private Vector3 _position;
		private float _scale;
		private static Vector3 _pendingPosition;
		private static float _pendingScale = 1f;

		public static void SetTarget(GameObject target, Vector3 position, float scale = 1f)
		{
			_target = target;
			_pendingPosition = position;
			_pendingScale = scale;

			if (_instance != null)
			{
				_instance._position = position;
				_instance._scale = scale;
				_instance.HandleTarget();
			}
		}

		protected override void OnOpened()
		{
			_instance = this;
			_position = _pendingPosition;
			_scale = _pendingScale;

			HandleTarget();

			base.OnOpened();
		}

		protected override void OnClosed()
		{
			_target = null;

			_instance = null;

			base.OnClosed();
		}

		private void HandleTarget()
		{
			if (_target == null) return;

			var targetWidget = _target.GetComponent<UIWidget>();

			var widthTarget = 200;
			var heightTarget = 200;

			if (targetWidget != null)
			{
				widthTarget = targetWidget.width;
				heightTarget = targetWidget.height;
			}
			else
			{
				// Objects without a widget have no size to anchor to, so the pointer is placed at
				// the position divided by the scale; e.g. position (300, 150) with scale 1.5 gives
				// (200, 100).
				Pointer.transform.position = _instance._position / _instance._scale;
			}

			Pointer.SetDimensions(widthTarget, heightTarget);

			if (targetWidget != null)
			{
				SetPointerAnchors();
			}

			var w = widthTarget*WMultiplier;
			var h = heightTarget*HMultiplier;

			SetShadeAnchors(w, h);
		}

		private void SetPointerAnchors()
		{
			Pointer.SetAnchor(_target, 0, 0, 0, 0);
			Pointer.ResetAndUpdateAnchors();
		}

		private void SetShadeAnchors(int w = 0, int h = 0)
		{
			// Offsets of minus and plus half the shade size on every side, measured from the
			// pointer.
			PointingShade.SetAnchor(Pointer.gameObject, -1*w/2, -1*h/2, w/2, h/2);

			PointingShade.ResetAnchors();
		}
	}
}
