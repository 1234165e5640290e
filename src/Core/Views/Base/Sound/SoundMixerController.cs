/*
 * Routes audio sources to output groups of one AudioMixer and parents sound objects under the
 * mixer's game object. While no instance exists, both kinds of request are queued in static
 * collections. Init replays those queues, marks the controller initialized and then fires the
 * static OnInitialize event, which ExecuteAfterInitialize uses to defer callbacks until that
 * moment. Mixer parameters are faded through ITweenMixer objects cached per parameter name in a
 * static dictionary, so a preset registered with AddTweener is used instead of the default one
 * that TweenParam creates on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Animations.Tweeners;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Core.Views.Base.Sound
{
    public class SoundMixerController : SingletonBehavior<SoundMixerController>
    {
        public const float MinVolume = -80f;

        public bool Initialized { get; private set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static and keyed by mixer parameter name; TweenParam adds an entry for a name on its
        /// first call when none was registered.
        /// </summary>
        private static readonly Dictionary<string, ITweenMixer> Tweeners = new Dictionary<string, ITweenMixer>();

        public AudioMixer SoundMixer;

        /// <summary>
        /// Sources per clip name that were requested while no instance existed; a source is kept at
        /// most once per clip.
        /// </summary>
        private static readonly Dictionary<string, List<AudioSource>> PostponedConnections =
            new Dictionary<string, List<AudioSource>>();

        private static readonly List<SoundAsset> PostponedPlacings = new List<SoundAsset>();

        /// <summary>
        /// Callbacks given before initialization go into the static event and run in subscription
        /// order when Init fires it.
        /// </summary>
        public void ExecuteAfterInitialize(Action callback)
        {
            if (Instance != null && Instance.Initialized)
            {
                callback();
            }
            else
            {
                OnInitialize += callback;
            }
        }

        private static event Action OnInitialize;

        public void Init()
        {
            CheckConnectionsAndPlacings();

            Initialized = true;

            if (OnInitialize != null)
            {
                OnInitialize();
            }
        }

        /// <summary>
        /// Pairs with a null or empty clip name, or a null list, are skipped. Replay goes through
        /// the public ConnectSource and PlaceSound, which act directly only once Instance is
        /// non-null.
        /// </summary>
        private void CheckConnectionsAndPlacings()
        {
            Dictionary<string, List<AudioSource>> pendingConnections = PostponedConnections;
            foreach (KeyValuePair<string, List<AudioSource>> pair in pendingConnections
                .Where((pair, i) => !string.IsNullOrEmpty(pair.Key) && pair.Value != null))
            {
                foreach (AudioSource source in pair.Value)
                {
                    ConnectSource(pair.Key, source);
                }
            }

            foreach (SoundAsset playing in PostponedPlacings)
            {
                PlaceSound(playing);
            }
        }

        /// <summary>
        /// Registers a preset tweener for a parameter; a later TweenParam of that name uses it.
        /// </summary>
        public void AddTweener(string paramName, ITweenMixer tween)
        {
            Tweeners[paramName] = tween;
        }

        public void TweenParam(string paramName, float value, float transitionTime)
        {
            ITweenMixer tween;
            // Without a preset, a TweenMixerNGUI component is added to the instance's game object
            // and cached under this name, so later calls for the same parameter reuse it.
            if (!Tweeners.TryGetValue(paramName, out tween))
            {
                tween =
                    Instance.gameObject.AddComponent<TweenMixerNGUI>();

                if (tween == null)
                {
                    return;
                }

                Tweeners.Add(paramName, tween);
            }

            tween.Run(
                paramName, Instance.SoundMixer, value, transitionTime);
        }

        public static void ConnectSource(string clip, AudioSource source)
        {
            // A source that already has an output group is neither changed nor queued.
            if (source.outputAudioMixerGroup)
            {
                return;
            }

            // Without an instance, the source is remembered under its clip name so that Init can
            // connect it later.
            if (!Instance)
            {
                if (!PostponedConnections.ContainsKey(clip))
                {
                    PostponedConnections[clip] = new List<AudioSource>();
                }

                List<AudioSource> pendingList = PostponedConnections[clip];
                if (!pendingList.Contains(source))
                {
                    pendingList.Add(source);
                }
                return;
            }

            // The clip name is the search path for the lookup; when nothing matches, a warning is
            // logged and the source is left unrouted.
            AudioMixerGroup[] groups = Instance.SoundMixer.FindMatchingGroups(clip);
            if (groups.Length == 0)
            {
                Log.Warn("Warning! There are no group in mixer for clip: " + clip);
                return;
            }

            if (groups.Length > 1)
            {
                // Several matches are narrowed to groups whose name equals the clip exactly, when
                // any exist. If more than one remains, the first is used and a warning is logged.
                AudioMixerGroup[] exactGroups = groups.Where(group => group.name == clip).ToArray();
                // Example: if the groups Music and MusicLoop are found for clip Music, only Music
                // is kept and no warning follows.
                if (exactGroups.Length > 0)
                {
                    groups = exactGroups;
                }
            }
            if (groups.Length > 1)
            {
                Log.Warn("Warning! There are more than 1 group in mixer which could be applied as output group for clip: " + clip);
            }

            source.outputAudioMixerGroup = groups[0];
        }

        public static void PlaceSound(SoundAsset instance)
        {
            // Before an instance exists, the asset is only remembered, and Init reparents it
            // later.
            if (!Instance)
            {
                PostponedPlacings.Add(instance);
                return;
            }

            instance.transform.parent = Instance.transform;
        }
    }
}
