namespace Assets.Core.Model.Common.Collections
{
    /// <summary>
    /// An item that CachedList finds by its key.
    /// </summary>
    public interface ICacheEntity<TKey>
    {
        TKey Key { get; }
    }
}
