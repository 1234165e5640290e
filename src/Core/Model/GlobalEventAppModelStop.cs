namespace Assets.Core.Model
{
    /// <summary>
    /// Raised by AppModel.Stop once the user has been let go.
    /// </summary>
    public class GlobalEventAppModelStop
    {
    }
}
