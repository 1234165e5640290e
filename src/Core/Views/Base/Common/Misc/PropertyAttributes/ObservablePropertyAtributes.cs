/*
 * Attributes holding callback method names as strings; the derived one adds a float Min and Max
 * range.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc.PropertyAttributes
{
	public class ObservablePropertyAttribute : PropertyAttribute
	{
		public string PreEditCallback;
		public string EditedCallbackName;
	}

	public class ObservablePropertyFloatRangeAttribute : ObservablePropertyAttribute
	{
		public float Min;
		public float Max;
	}
}
