/*
 * A binding whose context can be dropped with ResetContext and refreshed with UpdateContext.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IBinding
    {
        void ResetContext();

        void UpdateContext();
    }
}
