/*
 * On Start, divides the local scale by the world scale; since the world scale already includes the
 * local scale, a parent at 2 and a local of 3 give 6, and the new local scale becomes 0.5.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
	public class ClearParentScale : MonoBehaviour
	{
		private void Start()
		{
			Vector3 parentScale = transform.lossyScale;
			Vector3 localScale = transform.localScale;
			transform.localScale = new Vector3(localScale.x / parentScale.x, localScale.y / parentScale.y, localScale.z / parentScale.z);
		}
	}
}
