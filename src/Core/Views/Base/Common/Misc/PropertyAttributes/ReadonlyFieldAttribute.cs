/*
 * Marker attribute carrying no data; applying it to a field is its whole content.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc.PropertyAttributes
{
	public class ReadonlyFieldAttribute : PropertyAttribute
	{
	}
}
