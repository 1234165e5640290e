/*
 * Reports whether a tooltip is available.
 */
namespace Assets.Core.Views.Base.Common
{
    public interface ITooltip
    {
        bool IsAvailable { get; }
    }
}
