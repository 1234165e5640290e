/*
 * Keeps its GameObject inactive by deactivating it on Awake and on every enable.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class OnlyProfilerAndWinSwitcher : MonoBehaviour
	{
		protected void Awake()
		{
			gameObject.SetActive(false);
		}

		protected void OnEnable()
		{
			gameObject.SetActive(false);
		}
	}
}
