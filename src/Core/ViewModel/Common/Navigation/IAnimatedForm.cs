/*
 * Extends IForm with a read-only animation switch and a settable FormAnimationStates phase.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IAnimatedForm : IForm
    {
        bool UseAnimation { get; }
        FormAnimationStates AnimatingState { get; set; }
    }
}
