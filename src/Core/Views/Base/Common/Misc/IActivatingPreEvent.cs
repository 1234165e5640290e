namespace Assets.Core.Views.Base.Common.Misc
{
    /// <summary>
    /// Международный интерфейс синхронизации MonoBehaviour Start + OnEnable и LateMonoBehaviour Start + OnEnable, нужен для синхронизации представлений разных типов. 
    /// </summary>
    public interface IActivatingPreEvent
    {
        /// <summary>
        /// Two paired hooks, one for enabling and one for disabling.
        /// </summary>
        void OnPreEnable();
        void OnPreDisable();
    }
}
