namespace Assets.Core.Dependencies.Helpers
{
    /// <summary>
    /// The device's network state as the native plugin reports it (its int is cast as is); Error
    /// stands for a state that could not be read.
    /// </summary>
    public enum NetworkState
    {
        Error = -1,
    }
}
