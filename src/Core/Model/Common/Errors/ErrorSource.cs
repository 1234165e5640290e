namespace Assets.Core.Model.Common.Errors
{
    /// <summary>
    /// Where a fault came from; the handlers pick message texts and buttons by it.
    /// </summary>
    public enum ErrorSource
    {
        GameCommand,
        Auth,
        SignIn,
        AutoRefresh,
    }
}
