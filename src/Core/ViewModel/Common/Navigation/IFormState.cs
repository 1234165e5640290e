using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    /// <summary>
    /// Read-only view of a form, split from IForm's open and close methods.
    /// </summary>
    public interface IFormState
    {
        FormType Type { get; }
        bool IsOpened { get; } //Closing must change this state to false
        object CurrentContextState { get; }
    }
}
