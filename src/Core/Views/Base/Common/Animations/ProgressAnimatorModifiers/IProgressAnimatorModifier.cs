/*
 * Adjusts an animated progress step. Modify takes the time left and the current value, outputs a
 * value and a speed, and returns a bool; OnFinish receives the time left.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.ProgressAnimatorModifiers
{
    public interface IProgressAnimatorModifier
    {
        GameObject AnimatedGameObject { get; set; }

        bool Modify(float leftTime, float currentValue, out float value, out float speed);

        void OnFinish(float leftTime);
    }
}
