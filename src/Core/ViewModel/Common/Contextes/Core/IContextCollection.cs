/*
 * An indexed collection of contexts with a change event, a plain Count, an observable ItemsCount,
 * and a placeholder context for each item index.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IContextCollection
    {
        event Collection.ItemsChanged OnItemsChanged;

        ReadProperty<int> ItemsCount { get; }

        int Count { get; }

        VariableContext GetItemPlaceholder(int collectionItemIndex);

        IContext this[int index] { get; }
    }
}
