/*
 * Names nine UI layers, with values running from Ground = 0 to WaitingView = 8 in declaration
 * order.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public enum LayerId
    {
        Ground,
        Navigation,
        Forms,
        Notification,
        Popups,
        Wizard,
        Alerts,
        ErrorAlerts,
        WaitingView
    }
}
