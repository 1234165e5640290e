/*
 * Exposes a read-write float Value for a progress bar.
 */
namespace Assets.Core.Views.Base.Common.UI
{
    public interface IProgressBar
    {
        float Value { get; set; }
    }
}
