namespace Assets.Core.Model.Common.GlobalEvents
{
    /// <summary>
    /// Asks the support manager to open the support form.
    /// </summary>
    public class GlobalEventNeedSupport
    {
    }
}
