/*
 * A binding path with a depth, an emptiness flag and an enumerator over its segments.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IBindingPath
    {
        int Depth { get; }

        bool Empty { get; }

        IPathEnumerator GetEnumerator();
    }
}
