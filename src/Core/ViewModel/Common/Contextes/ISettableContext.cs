/*
 * A context set from a value of T. Because T is contravariant, a setter for a base type can be
 * used where a derived type is expected.
 */
namespace Assets.Core.ViewModel.Common.Contextes
{
    public interface ISettableContext<in T>
    {
        void Set(T value);
    }
}
