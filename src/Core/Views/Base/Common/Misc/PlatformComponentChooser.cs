/*
 * On Start, destroys IosComponent if one is assigned. AndroidComponent and EditorComponent are
 * left untouched.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class PlatformComponentChooser : MonoBehaviour
	{
		public Component IosComponent;

		public Component AndroidComponent;

		public Component EditorComponent;

		protected void Start()
		{
			if (IosComponent)
			{
				Destroy(IosComponent);
			}
		}
	}
}
