/*
 * Plays a playlist of sound assets one after another, wrapping around at both ends, and loops a
 * one-track playlist. Each start goes through TryPlayTrack, which replaces the single sequencing
 * coroutine. That coroutine picks the start time (random, remembered or zero), plays the track,
 * waits for it to end and then calls PlayNext. Stopping or disabling saves the playback position,
 * so RememberMuteTime can resume from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Sound
{
    public class MusicPlayer : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public List<SoundAsset> Playlist;

        public bool RandomFirstStartTime;

        public bool RememberMuteTime;

        /// <summary>
        /// Seconds to choose among for a random start; when empty, any whole second of the clip may
        /// be chosen.
        /// </summary>
        public List<int> RandomStartPoints;

        [EnumForInteger("LifecycleSteps")]
        public int PlayOn;

        /// <summary>
        /// Index of the last playlist entry chosen; PlayNext and PlayPrev step from it.
        /// </summary>
        public int Track { get; private set; }

        private SoundAsset _currentSoundAsset;
        /// <summary>
        /// Playback position taken by Stop, used once by RememberMuteTime and then cleared.
        /// </summary>
        private float _savedTime;

        protected IEnumerator CurrentCoroutine;

        protected void Awake()
        {
        }

        protected void OnEnable()
        {
            if (PlayOn == (int) LifecycleSteps.Enabled)
            {
                Play();
            }
        }

        protected void Start()
        {
            // Awake does nothing itself, so a PlayOn of Awake also starts playback here at Start.
            if (PlayOn == (int) LifecycleSteps.BeforeFirstFrame || PlayOn == (int) LifecycleSteps.Awake)
            {
                Play();
            }
        }

        public void Play()
        {
            Play(false);
        }

        public void Play(bool randomStartTime)
        {
            if (randomStartTime)
            {
                // The flag is only raised here, never lowered; the coroutine clears it after one
                // use.
                RandomFirstStartTime = true;
            }

            TryPlayTrack(Track);
        }

        public void Stop()
        {
            if (_currentSoundAsset == null)
            {
                return;
            }

            _savedTime = _currentSoundAsset.Instance.Source.time;
            _currentSoundAsset.Stop();
        }

        protected IEnumerator PlayTrackCoroutine(int trackNumber)
        {
            if (_currentSoundAsset)
            {
                _currentSoundAsset.Stop();
            }

            if (Playlist.Count == 0)
            {
                yield break;
            }

            // Out-of-range indexes wrap: with three tracks, 3 becomes 0 and -1 becomes 3 + -1 = 2.
            if (trackNumber >= Playlist.Count)
            {
                trackNumber = 0;
            }

            if (trackNumber < 0)
            {
                trackNumber = Playlist.Count + trackNumber;
            }

            var track = Playlist[trackNumber];
            if (!track)
            {
                yield break;
            }

            Track = trackNumber;

            _currentSoundAsset = track;

            if (_currentSoundAsset == null
                || _currentSoundAsset.Instance == null
                || _currentSoundAsset.Instance.Source == null
                || _currentSoundAsset.Clip == null)
            {
                Log.Error("Broken sound asset");
                yield break;
            }
            
            if (RandomFirstStartTime)
            {
                if (RandomStartPoints == null || RandomStartPoints.Count == 0)
                {
                    // Random.Range with ints excludes the maximum, so a 125.7 second clip starts
                    // at a whole second from 0 to 124.
                    _currentSoundAsset.Instance.Source.time = UnityEngine.Random.Range(0, (int)_currentSoundAsset.Instance.Clip.length);
                }
                else
                {
                    var index = UnityEngine.Random.Range(0, RandomStartPoints.Count);
                    var time = RandomStartPoints[index];
                    // A configured point at or beyond the clip's length starts from 0 instead.
                    _currentSoundAsset.Instance.Source.time = time < _currentSoundAsset.Instance.Clip.length ? RandomStartPoints[index] : 0;
                }

                RandomFirstStartTime = false;
            }
            else if (RememberMuteTime)
            {
                _currentSoundAsset.Instance.Source.time = _savedTime;
                _savedTime = 0;
            }
            else
            {
                _currentSoundAsset.Instance.Source.time = 0;
            }

            _currentSoundAsset.Play();

            if (Playlist.Count == 1)
            {
                // A single track loops on the audio source itself, and the coroutine ends here.
                _currentSoundAsset.Instance.Source.loop = true;
            }
            else
            {
                // After one frame, waits out the clip's remaining length from the chosen start
                // time, then polls every 0.05 seconds until the source stops before moving on.
                yield return null;
                yield return new WaitForSeconds(track.Clip.length - _currentSoundAsset.Instance.Source.time);
                while (_currentSoundAsset.Instance.Source.isPlaying)
                {
                    yield return new WaitForSeconds(0.05f);
                }

                PlayNext();
            }
        }

        [ContextMenu("Play next track")]
        public void PlayNext()
        {
            TryPlayTrack(Track + 1);
        }

        [ContextMenu("Play previous track")]
        public void PlayPrev()
        {
            TryPlayTrack(Track - 1);
        }

        public void TryPlayTrack(int trackNumber)
        {
            // A destroyed component compares equal to null in Unity, so calls that arrive after
            // destruction do nothing.
            if (!this)
            {
                return;
            }

            // Stopping the previous coroutine keeps only one sequencer alive, so an old one cannot
            // later call PlayNext over the new track.
            if (CurrentCoroutine != null)
            {
                StopCoroutine(CurrentCoroutine);
            }

            CurrentCoroutine = PlayTrackCoroutine(trackNumber);
            StartCoroutine(CurrentCoroutine);
        }

        protected void OnDisable()
        {
            Stop();
        }
    }
}
