using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Vip;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Returned by AddPoints on a level gain. Either part may be null, and DownLevel skips null
    /// parts.
    /// </summary>
    public class LevelUpUndoState
    {
        public RewardUndoState RewardState { get; set; }
        public VipUndoState VipState { get; set; }
    }
}
