/*
 * A context that can be enabled and disabled and that resolves a binding path to a command, a
 * property or a collection. Each lookup also receives the binding that asked for it.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IContext
    {
        bool Enabled { get; }

        void Enable();

        void Disable();

        System.Delegate FindCommand(IBindingPath path, IBinding binding);

        Property FindProperty(IBindingPath path, IBinding binding);

        IContextCollection FindCollection(IBindingPath path, IBinding binding);
    }
}
