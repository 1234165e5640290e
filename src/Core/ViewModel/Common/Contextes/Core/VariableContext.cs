/*
 * Parameterless callback delegate for changes to a variable context.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public delegate void VariableContextChangeDelegate();
}
