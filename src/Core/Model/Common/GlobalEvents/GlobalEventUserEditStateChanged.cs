using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.GlobalEvents
{
    /// <summary>
    /// Tells the waiting view that user editing became blocked or free again.
    /// </summary>
    public class GlobalEventUserEditStateChanged
    {
        public UserEditState State;
    }
}
