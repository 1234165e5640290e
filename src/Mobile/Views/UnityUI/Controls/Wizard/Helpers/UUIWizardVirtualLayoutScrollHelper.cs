/*
 * Scrolls a UUIVirtualLayoutBinding to a target index when the bound numeric value changes, acting
 * only on indices listed in Steps.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.UnityUI.Bindings.UI;
using Assets.Mobile.Views.Base.Controls.Wizard;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
	public class UUIWizardVirtualLayoutScrollHelper : NumericBinding
	{
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> Steps;
		public UUIVirtualLayoutBinding VirtualLayoutOnCameraBinding;

		protected override void OnAwake()
		{
			base.OnAwake();
			if(VirtualLayoutOnCameraBinding == null)
			{
				Debug.LogError("UUIWizardVirtualLayoutScrollHelper. UUIVirtualLayoutBinding missing.", this);
			}
		}

		protected override void ApplyNewValue(double val)
		{
			// The cast truncates toward zero, so 4.9 targets index 4; values not in Steps,
			// negative values or a missing layout are ignored.
			var index = (int) val;
			if (!Steps.Contains(index) || VirtualLayoutOnCameraBinding == null || index < 0)
			{
				return;
			}

			VirtualLayoutOnCameraBinding.SetTargetIndex((int) val);
		}
	}
}
