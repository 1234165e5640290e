/*
 * Each time the object is enabled, every UITweener on it gets a fresh random delay between 0 and
 * MaxDelay.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners
{
	[AddComponentMenu("Braredex/Binding/Random Tween Delay")]
	public class RandomTweenDelay : MonoBehaviour {
		public float MaxDelay = 1f;

		protected void OnEnable() {
			UITweener[] allTweeners = GetComponents<UITweener>();
			if (allTweeners != null) {
				foreach (UITweener tweener in allTweeners) {
					tweener.delay = Random.Range(0, MaxDelay);
				}
			}
		}

	}
}
