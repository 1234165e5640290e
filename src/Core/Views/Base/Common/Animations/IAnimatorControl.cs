/*
 * Declared internal to its assembly; it toggles animation control through a single read-write
 * flag.
 */
namespace Assets.Core.Views.Base.Common.Animations
{
    interface IAnimatorControl
    {
        bool EnabledAnimationControl { get; set; }
    }
}
