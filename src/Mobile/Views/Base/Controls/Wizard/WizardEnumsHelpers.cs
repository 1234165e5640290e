/*
 * Declares two empty PropertyAttribute subclasses, nested in a static class, for tagging fields.
 */
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
	public static class WizardEnumsHelpers
	{
		public class WizardStepIdAsIntAttribute : PropertyAttribute
		{
		}

		public class WizardIdAsIntAttribute : PropertyAttribute
		{
		}
	}
}
