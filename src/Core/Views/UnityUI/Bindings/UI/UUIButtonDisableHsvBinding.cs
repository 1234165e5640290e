/*
 * Extends the HSV disable binding so that the bound flag also sets interactable on a Button
 * component, when the same object has one.
 */
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
	public class UUIButtonDisableHsvBinding : UUIDisableHsvBinding
	{
		protected override void ApplyNewValue(bool newValue)
		{
            base.ApplyNewValue(newValue);

			var button = gameObject.GetComponent("Button");
			if(button != null)
				((button as Button)).interactable = newValue;
		}
	}
}
