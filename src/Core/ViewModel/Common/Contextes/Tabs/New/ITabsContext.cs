using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs.New
{
    /// <summary>
    /// Container of tabs. Just for convenience.
    /// </summary>
    public interface ITabsContext
    {
        /// <summary>
        /// Returns the base IContext, so tab-specific members need a cast after lookup by name.
        /// </summary>
        IContext this[string name] { get; } //Indexes must be readonly - multi-phase tab initialization is kind of magic, I think external code here should be read-only always
    }
}
