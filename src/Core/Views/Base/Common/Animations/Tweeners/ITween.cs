/*
 * One tween: its TweenStyle, duration and time-scale setting, a check that its target is valid,
 * and a method that applies the value for a given float percentage.
 */
namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    public interface ITween
    {
        TweenStyle TweenStyle { get; }
        void TweenValue(float floatPercentage);
        bool IgnoreTimeScale { get; }
        float Duration { get; }
         bool ValidTarget();
    }
}
