/*
 * UI layers from Ground 0 up to Tooltips 9; every value after Ground is implicit.
 */
namespace Assets.Core.Views.Base.Common.Navigation
{
    public enum LayerId 
    {
        Ground = 0,
        Navigation,
        Forms,
        Notification,
        Popups,
        Wizard,
        Alerts,
        ErrorAlerts,
        WaitingView,
        Tooltips
    }
}
