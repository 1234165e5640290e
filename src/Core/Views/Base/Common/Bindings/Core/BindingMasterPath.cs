/*
 * Component that holds a master path string as a serialized field.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	[AddComponentMenu("Bindings/Master Path")]
	public class BindingMasterPath : MonoBehaviour
	{
		public string MasterPath = string.Empty;
	}
}
