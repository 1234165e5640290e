/*
 * Start and end hooks for a form animation, each taking no arguments.
 */
namespace Assets.Core.Views.Base.Common.Animations
{
    public interface IAnimationFormHandler
    {
        void StartAnimation();
        void EndAnimation();
    }
}
