/*
 * Exposes read-only start, current and end integer indices.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    public interface IIndexProvider
    {
        int IndexStart { get; }
        int IndexCurrent { get; }
        int IndexEnd { get; }
    }
}
