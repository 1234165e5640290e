/*
 * Animation phase stored in IAnimatedForm.AnimatingState: None (0, the default), Opening or
 * Closing.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public enum FormAnimationStates
    {
        None,
        Opening,
        Closing,
    }
}
