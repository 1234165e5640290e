/*
 * Drives an AudioSource's volume and pitch from how far its game object moved since the previous
 * physics step. Awake caches the source along with its starting volume, pitch and position. Each
 * FixedUpdate maps the step distance to target values between the Min and Max fields and moves the
 * current values toward those targets by fixed increments. It then stores the new position for the
 * next step.
 */
using System;
using UnityEngine;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Core.Views.Base.Sound
{
public class VehicleSoundControl : MonoBehaviour {

    public AudioSource AudioSrc;
    public PlaySound SoundPlayer;

    [Header("Adjust Volume")]
    public bool AdjustVolume = true;
    [Range (0.0f, 1.0f)]
    public float MaxVolume = 1.0f;
    [Range (0.0f,1.0f)]
    public float MinVolume = 0.0f;
    public float IncreaseVolumeSpeed = 0.05f;
    public float DecreaseVolumeSpeed = 0.01f;

    [Header("Adjust Pitch")]
    public bool AdjustPitch = true;
    [Range (-3.0f, 3.0f)]
    public float MaxPitch = 2.0f;
    [Range (-3.0f, 3.0f)]
    public float MinPitch = -1.0f;
    public float IncreasePitchSpeed = 0.05f;
    public float DecreasePitchSpeed = 0.01f;

    /// <summary>
    /// This is the step distance that maps to the Max values; Mathf.Lerp clamps larger ratios to 1,
    /// so faster movement stays at Max.
    /// </summary>
    public float MaxDistance = 1f;

    private Vector3 _position;
    private Vector3 _currentPosition;
    private float _currentDistance;
    private float _currentVolume;
    private float _currentPitch;

    protected void Awake() {
        if (SoundPlayer != null)
        {
            // An assigned SoundPlayer overrides any AudioSrc set in the inspector.
            AudioSrc = SoundPlayer.SoundAsset.Source;
        }
        if (AudioSrc != null) {
            _currentVolume = AudioSrc.volume;
            _currentPitch = AudioSrc.pitch;
        } else {
            Debug.LogWarning("Vehicle Sound Control has no AudioSource");
        }

        if (!AdjustVolume && !AdjustPitch) {
            Debug.LogWarning("Vehicle Sound Control has nothing to do");
        }

        _position = gameObject.transform.position;
        _currentPosition = _position;
    }

    protected void FixedUpdate() {
        _currentPosition = gameObject.transform.position;
        _currentDistance = Vector3.Distance(_position, _currentPosition);

        if (AdjustVolume && (AudioSrc != null)) {
            // Example with the defaults: moving 0.5 units in one step with MaxDistance 1 gives a
            // target volume of 0.5.
            float volume = Mathf.Lerp(MinVolume, MaxVolume, _currentDistance / MaxDistance);
            // Both checks can run in the same step: with a target of 0.5 and a current volume of
            // 0.48, the volume rises to 0.53 and then falls by 0.01 to 0.52.
            if (volume > _currentVolume) {
                _currentVolume += IncreaseVolumeSpeed;
            }
            if (volume <= _currentVolume) {
                _currentVolume = Mathf.Max(_currentVolume - DecreaseVolumeSpeed, MinVolume);
            }
            // Values within one speed of MinVolume are written as MinVolume; with the defaults,
            // any current volume below 0.05 plays at 0.
            if (_currentVolume < MinVolume + IncreaseVolumeSpeed || _currentVolume < MinVolume + DecreaseVolumeSpeed) {
                AudioSrc.volume = MinVolume;
            } else {
                AudioSrc.volume = _currentVolume;
            }
        }
        
        if (AdjustPitch && (AudioSrc != null)) {
            float pitch = Mathf.Lerp(MinPitch, MaxPitch, _currentDistance / MaxDistance);
            if (pitch > _currentPitch) {
                _currentPitch += IncreasePitchSpeed;
            }
            if (pitch <= _currentPitch) {
                _currentPitch = Mathf.Max(_currentPitch - DecreasePitchSpeed, MinPitch);
            }
            // Pitch has no such snap to the minimum and is written as it stands.
            AudioSrc.pitch = _currentPitch;
        }

        _position = _currentPosition;
    }
}
}
