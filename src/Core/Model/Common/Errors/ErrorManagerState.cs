namespace Assets.Core.Model.Common.Errors
{
    /// <summary>
    /// Default is 0. While the tutorial wizard runs, an unreachable network offers a relogin
    /// instead of a retry.
    /// </summary>
    public enum ErrorManagerState
    {
        Default,
        Wizard,
    }
}
