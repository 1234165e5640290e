/*
 * Contract for objects that expose a read-only Id of a caller-chosen key type.
 */
namespace Assets.Core.Model.Gameplay.Misc {
    public interface INote<TKey> {
        TKey Id { get; }
    }
}
