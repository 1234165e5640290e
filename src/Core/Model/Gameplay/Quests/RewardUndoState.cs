/*
 * Holds what undoing a quest reward needs: the black market item instances actually added and the
 * level-up undo state. AddedItems starts empty and only this class can replace it.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Vip;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class RewardUndoState
    {
        public RewardUndoState()
        {
            AddedItems = new List<UserBmiData>();
        }

        public List<UserBmiData> AddedItems { get; private set; }
        public LevelUpUndoState LevelUpState { get; set; }
        public VipUndoState VipState { get; set; }
        public bool LevelUp { get; set; }
    }
}
