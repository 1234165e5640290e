/*
 * Form view helper that does nothing: SetSides is empty and AddGentlyDisabler returns null.
 */
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Common
{
	public class FormViewHelperUUI : IFormViewHelper
	{
		public void SetSides(GameObject gameObject, Vector2 position, Vector2 size)
		{
		}

		public IGentlyDisabler AddGentlyDisabler(GameObject gameObject)
		{
			return null;
		}
	}
}
