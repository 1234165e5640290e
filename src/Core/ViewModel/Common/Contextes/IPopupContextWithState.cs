/*
 * A popup context that also accepts an untyped state object through SetState.
 */
namespace Assets.Core.ViewModel.Common.Contextes
{
    public interface IPopupContextWithState : IPopupContext
    {
        void SetState(object state);
    }
}
