/*
 * Combines an animated form with animation start and end hooks, and lets the view set its position
 * and size as Vector2 values.
 */
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public interface IAnimatedFormView : IAnimatedForm, IAnimationFormHandler
    {
        void SetSides(Vector2 position, Vector2 size);
    }
}
