/*
 * Plays a sound asset as a one-shot when a chosen input event fires or when the object reaches a
 * chosen lifecycle step. Trigger is compared with the ExecuteEvents value produced by the press,
 * release and click handlers. PlayOn is compared with the LifecycleSteps value of Awake, Start or
 * OnEnable.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;
using Object = System.Object;


namespace Assets.Core.Views.Base.Sound
{
    [AddComponentMenu("Braredex/Play Sound")]
    public class PlaySound : MonoBehaviour
    {
        [EnumForInteger("ExecuteEvents")]
        public int Trigger = 0;
        public SoundAsset SoundAsset;

        [EnumForInteger("LifecycleSteps")]
        public int PlayOn;

        public bool OverrideVolume;

        [Range(0f, 1f)]
        public float volume = 1f;

        protected void OnPress(bool isPressed)
        {
            OnEvent(isPressed ? (int) ExecuteEvents.Press : (int) ExecuteEvents.Release);
        }

        protected void OnClick()
        {
            OnEvent((int) ExecuteEvents.Click);
        }

        protected void OnEvent(int eventIndex)
        {
            // Events other than the configured one are ignored, so one component reacts to a
            // single kind of input.
            if (Trigger != eventIndex)
            {
                return;
            }

            Play();
        }

        protected void Start()
        {
            int startIndex = (int) LifecycleSteps.BeforeFirstFrame;

            if (PlayOn == startIndex)
            {
                Play();
            }
            else
            {
                OnLifecycleStep(startIndex);
            }
        }

        protected void Awake()
        {
            OnAwake();
        }

        /// <summary>
        /// Awake and OnEnable go through virtual methods, so subclasses can override what happens
        /// at those steps.
        /// </summary>
        protected virtual void OnAwake()
        {
            int awakeIndex = (int) LifecycleSteps.Awake;

            if (PlayOn == awakeIndex)
            {
                Play();
            }
            else
            {
                OnLifecycleStep(awakeIndex);
            }
        }

        protected virtual void OnEnable()
        {
            int enableIndex = (int) LifecycleSteps.Enabled;

            // Runs on every enable, so the sound plays again each time the object is re-enabled.
            if (PlayOn == enableIndex)
            {
                Play();
            }
            else
            {
                OnLifecycleStep(enableIndex);
            }
        }

        protected void OnLifecycleStep(int stepIndex)
        {
            if (stepIndex != PlayOn)
            {
                return;
            }

            Play();
        }

        [ContextMenu("Play")]
        public void Play()
        {
            if (!this.SoundAsset)
            {
                return;
            }

            // One-shot playback layers repeated triggers instead of restarting the clip; an
            // overridden volume scales the source's own.
            this.SoundAsset.PlayOneShot(OverrideVolume ? volume : 1f);
        }

        [ContextMenu("Stop")]
        public void Stop()
        {
            if (!this.SoundAsset)
            {
                return;
            }

            this.SoundAsset.Stop();
        }
    }
}
