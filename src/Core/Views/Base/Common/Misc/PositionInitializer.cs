/*
 * On Start, sets the local position with each axis drawn randomly between Min and Max.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class PositionInitializer : MonoBehaviour
	{
		public Vector3 Min;
		public Vector3 Max;

		protected void Start()
		{
			transform.localPosition =
				new Vector3(Random.Range(Min.x, Max.x), Random.Range(Min.y, Max.y), Random.Range(Min.z, Max.z));
		}
	}
}
