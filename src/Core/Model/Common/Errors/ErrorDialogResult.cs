using System;

namespace Assets.Core.Model.Common.Errors
{
    /// <summary>
    /// Buttons of an error dialog, one bit each, so a set of buttons is one value. The dialog
    /// shows them in the order of their values.
    /// </summary>
    [Flags]
    public enum ErrorDialogResult
    {
        Ok = 1,
        Yes = 2,
        No = 4,
        Continue = 8,
        Retry = 16,
        Relogin = 32,
        LogOut = 64,
        Support = 128,
        Abort = 256,
        Download = 512,
    }
}
