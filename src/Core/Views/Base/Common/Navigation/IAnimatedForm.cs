/*
 * Forms that can animate: UseAnimation reports whether animation applies, and AnimatingState holds
 * None, Opening or Closing.
 */
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Common.Navigation
{
    public enum FormAnimationStates
    {
        None,
        Opening,
        Closing
    }

    public interface IAnimatedForm : IForm
    {
        bool UseAnimation { get; }
        FormAnimationStates AnimatingState { get; set; }
    }

}
