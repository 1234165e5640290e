/*
 * Read-only popup facts: its PopupType, whether it is modal and whether it is open.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IPopupState
    {
        PopupType Type { get; }
        bool IsModal { get; }
        bool IsOpened { get; }
    }
}
