/*
 * Fades a target mesh's material colour while the button is held: a press shows the target and
 * tweens it towards ToColor, and a release reverses the tween and hides the target after Duration.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
    public class ButtonMeshHSV : MonoBehaviour
    {
        public GameObject TweenTarget;
        TweenColor _tween;
        public Color ToColor = new Color(1, 1, 1, .07f);
        public Color FromColor = new Color(1, 1, 1, 0);
        public float Duration = .1f;

        public void Awake()
        {
            TweenTarget.GetComponent<Renderer>().material.color = FromColor;
        }

        public void OnPress(bool isDown)
        {
            if (isDown)
            {
                // Cancels a hide still pending from an earlier release, so it cannot switch the
                // target off during this press.
                StopAllCoroutines();
                TweenTarget.SetActive(true);
                // The first press creates the tween, where isDown is always true, so ToColor is
                // chosen; later presses rewind it.
                if (_tween) _tween.ResetToBeginning();
                else _tween = TweenColor.Begin(TweenTarget, Duration, isDown ? ToColor : FromColor);
                _tween.PlayForward();
            }
            else
            {
                if (_tween)
                {
                    _tween.PlayReverse();
                    // Waits one Duration so the reverse fade can finish before the target is
                    // hidden.
                    StartCoroutine(DisableTargetAfter(Duration));
                }
                else 
                    TweenTarget.SetActive(false);
            }
        }

        private IEnumerator DisableTargetAfter(float secs)
        {
            yield return new WaitForSeconds(secs);
            TweenTarget.SetActive(false);
        }
    }
}
