/*
 * Wraps an audio clip and source, so the clip can be played through a lazily resolved instance
 * routed to a named mixer group. Instance resolves to this component once its Awake has run.
 * Otherwise it clones the game object, places the clone through the mixer controller and uses the
 * clone. Each access then connects the instance's source to AudioGroupName once.
 */
using System;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class SoundAsset : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "Reset")]
        public AudioClip Clip;

        public AudioSource Source;

        [ObservableProperty(EditedCallbackName = "Reset")]
        public string AudioGroupName;

        public bool DontCreateInstances;

        [NonSerialized]
        private bool _checked;

        [NonSerialized]
        private SoundAsset _instance;

        public SoundAsset Instance
        {
            get
            {
                // Create an instance when not found.
                if (!_instance)
                {
                    // With DontCreateInstances, calling Awake by hand makes this component its own
                    // instance rather than cloning.
                    if (DontCreateInstances)
                    {
                        Awake();
                    }
                    else
                    {
                        // Instantiate copies the whole game object; the NonSerialized fields are
                        // not copied, so the clone starts unconnected.
                        var newSourceObject = Instantiate(gameObject);
                        _instance = newSourceObject.GetComponent<SoundAsset>();

                        Place();
                    }
                }
                CheckAndConnect();
                return _instance;
            }
        }

        protected void Awake()
        {
            _instance = this;
        }

        [ContextMenu("Play")]
        public void Play()
        {
            if (!Instance)
            {
                return;
            }

            // A clip already on the source is kept; Clip is assigned only when the source has
            // none.
            if (!Instance.Source.clip)
            {
                Instance.Source.clip = Clip;
            }

            Instance.Source.Play();
        }

        [ContextMenu("PlayOneShot")]
        public void PlayOneShot()
        {
            if (!Instance)
            {
                return;
            }

            Instance.Source.PlayOneShot(Clip);
        }

        /// <summary>
        /// As PlayOneShot, at volumeScale times the source's volume.
        /// </summary>
        public void PlayOneShot(float volumeScale)
        {
            if (!Instance)
            {
                return;
            }

            Instance.Source.PlayOneShot(Clip, volumeScale);
        }

        public void Stop()
        {
            // Uses the field rather than Instance, so stopping never creates a clone.
            if (!_instance)
            {
                return;
            }

            _instance.Source.Stop();
        }

        public void CheckAndConnect()
        {
            // _checked makes the connection happen once; without a group name or source, Connect
            // is skipped and tried again on later accesses.
            if (!_checked && _instance && _instance.Source && !string.IsNullOrEmpty(AudioGroupName))
            {
                Connect();
            }
        }

        public void Connect()
        {
            SoundMixerController.ConnectSource(AudioGroupName, _instance.Source);
            _checked = true;
        }
        
        public void Place()
        {  
            SoundMixerController.PlaceSound(Instance);
        }
    }
}
