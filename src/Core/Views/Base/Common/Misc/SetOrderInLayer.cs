/*
 * Copies OrderInLayer to the Renderer's sortingOrder on Start. The ObservableProperty attribute
 * names Start as the callback for edits, so the same method reapplies the value.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	[AddComponentMenu("Effects/SetOrderInLayer")]
	[RequireComponent(typeof (Renderer))]
	public class SetOrderInLayer : MonoBehaviour
	{
		[ObservableProperty(EditedCallbackName = "Start")]
		public int OrderInLayer;
		protected void Start()
		{
			Renderer renderer = GetComponent<Renderer>();
			if (!renderer)
				return;
			renderer.sortingOrder = OrderInLayer;
		}
	}
}
