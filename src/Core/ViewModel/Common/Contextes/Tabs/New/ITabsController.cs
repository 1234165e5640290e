namespace Assets.Core.ViewModel.Common.Contextes.Tabs.New
{
    /// <summary>
    /// Controller of tabs. Binding paths through it name its public properties, not fields.
    /// </summary>
    public interface ITabsController
    {
    }
}
