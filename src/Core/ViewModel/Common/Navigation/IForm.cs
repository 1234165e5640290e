/*
 * Form contract on top of IFormState: open it with an untyped state object, disable it or close
 * it.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IForm : IFormState
    {
        void Open(object state);
        void Disable();
        void Close();
    }
}
