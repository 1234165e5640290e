/*
 * A UITweener that lerps a hue, saturation and value vector from from to to. It applies the result
 * through an NGUIRendererHsvControl, which it fetches or adds on the first access to Value. The
 * overrides and context menu entries copy values between the control and the tween endpoints.
 */
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.Views.NGUI.Extensions.Rendering;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners {
	public class TweenRendererHsv : UITweener {
		private NGUIRendererHsvControl _control;
		private bool _checked;

		public Vector3 from = new Vector3(0f, 1f, 1f);
		public Vector3 to = new Vector3(0f, 1f, 1f);

		public Vector3 Value {
			get {
				CheckParameters();
				return _control.CurrentHsv;
			}
			set {
				CheckParameters();
				_control.SetHsv(value);
			}
		}

		protected override void OnUpdate(float factor, bool isFinished) {
			Value = Vector3.Lerp(from, to, factor);
		}

		private void CheckParameters() {
			// _checked limits GetOrAddComponent to a single call per instance.
			if (_checked)
				return;
			_control = gameObject.GetOrAddComponent<NGUIRendererHsvControl>();
			_checked = true;
		}

		public override void SetStartToCurrentValue() {
			from = Value;
		}

		public override void SetEndToCurrentValue() {
			to = Value;
		}

		[ContextMenu("Assume value of 'From'")]
		protected void SetCurrentValueToStart() {
			Value = from;
		}

		[ContextMenu("Assume value of 'To'")]
		protected void SetCurrentValueToEnd() {
			Value = to;
		}
	}
}
