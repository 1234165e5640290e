/*
 * After each enable, waits a random whole number of seconds and then plays a sound asset,
 * repeating while Loop is set; re-enabling discards the pending wait and starts over.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Core.Views.Base.Sound
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioPlayRandomiser : MonoBehaviour
    {
        public SoundAsset Asset;
        public int PlayDelayMin;
        public int PlayDelayMax;
        public bool Loop;

        private Coroutine _coroutine;

        protected void OnEnable()
        {
            // Stop last coroutine
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(PlayCoroutine());
        }

        protected IEnumerator PlayCoroutine()
        {
            // With no asset assigned, falls back to a SoundAsset on the same game object.
            if (!Asset)
            {
                Asset = GetComponent<SoundAsset>();
            }

            do
            {
                // Integer Random.Range excludes its maximum, so PlayDelayMin 2 and PlayDelayMax 5
                // give a delay of 2, 3 or 4 seconds.
                yield return new WaitForSeconds(
                    Random.Range(PlayDelayMin, PlayDelayMax));
                Asset.Play();
            } while (Loop);
        }
    }
}
