/*
 * Tab selection state held in a single settable IsSelected flag.
 */
namespace Assets.Core.Views.Base.Common.Buttons
{
    public interface ITabBehaviour
    {
        bool IsSelected { get; set; }
    }
}
