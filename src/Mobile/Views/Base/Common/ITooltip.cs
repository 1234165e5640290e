namespace Assets.Mobile.Views.Base.Common
{
    /// <summary>
    /// Interface that guarantee that the tooltip has the availability parameter
    /// </summary>
    public interface ITooltip
    {
        /// <summary>
        /// The property indicates the availability of the tooltip that will be taken into account when opening by the tooltip manager
        /// </summary>
        bool IsAvailable { get; }
    }
}
