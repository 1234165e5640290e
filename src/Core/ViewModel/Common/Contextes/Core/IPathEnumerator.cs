/*
 * Walks path segments: it reads the current segment as text or as an int index, and MoveNext and
 * CanMoveNext drive the walk.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IPathEnumerator
    {
        int Count { get; }

        string Current { get; }

        int CurrentAsIndex { get; }

        bool MoveNext();

        bool CanMoveNext();
    }
}
