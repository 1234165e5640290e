/*
 * Editing side of the VIP wrapper. It adds or removes points, moves the level to match, grants one
 * bonus activator per level gained, and starts, prolongs or shortens the timed VIP state. Each
 * change returns a VipUndoState that the matching undo method consumes, so the calls come in
 * pairs: OnUserLevelUp with OnUndoUserLevelUp, AddPoints with UndoAddPoints, and
 * ActivateOrProlongVipStateItem with UndoActivateOrProlongVipStateItem. Changes to the active
 * state are followed by construction acceleration updates.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Vip.Data;

namespace Assets.Core.Model.Gameplay.Vip
{
    public class VipWrapper : VipWrapperReadOnly
    {
        /// <summary>
        /// Black market item id used for the activators granted on a level gain.
        /// </summary>
        private const int BonusVipActivatorId = 502;

        public VipWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        { }

        /// <summary>
        /// Hides the read-only property so that assigning a state also enqueues
        /// VipActiveStateChanged. Direct writes to GameData.VipData.ActiveState do not go through
        /// this setter.
        /// </summary>
        public new VipState ActiveState
        {
            get { return GameData.VipData.ActiveState; }
            set
            {
                GameData.VipData.ActiveState = value;
                VipActiveStateChanged.Enqueue();
            }
        }

        public VipUndoState OnUserLevelUp()
        {
            // Below the required user level nothing changes and null is returned, which
            // OnUndoUserLevelUp treats as nothing to undo.
            if (User.Experience.Level < AppModel.Settings.Features.Vip.RequiredUserLevel)
            {
                return null;
            }
            InitializeIfNeed();
            return ApplyPoints();
        }

        public void OnUndoUserLevelUp(VipUndoState state)
        {
            if (state == null)
            {
                return;
            }
            UndoApplyPoints(state);
        }

        public VipUndoState AddPoints(int points)
        {
            InitializeIfNeed();
            var userVipData = GameData.VipData;
            // Points accumulate even below the required user level. In that case only an empty
            // undo state is returned and no level is recalculated.
            userVipData.VipPoints += points;

            if (User.Experience.Level < AppModel.Settings.Features.Vip.RequiredUserLevel)
            {
                return new VipUndoState();
            }
            return ApplyPoints();
        }

        private VipUndoState ApplyPoints()
        {
            var state = new VipUndoState();
            var vipData = StaticData.Current.VipData;
            var oldLevel = GameData.VipData.VipLevel;

            var userVipData = GameData.VipData;
            var nextLevel = vipData.GetVipLevelInfo(userVipData.VipLevel + 1);
            // Climbs one level at a time while the next level's threshold is met. For example,
            // level 2 with 350 points, where level 3 needs 300 and level 4 needs 500, ends at
            // level 3. A null lookup stops the climb at the top level.
            while (nextLevel != null && nextLevel.PointsToGet <= userVipData.VipPoints)
            {
                userVipData.VipLevel = nextLevel.Level;
                nextLevel = vipData.GetVipLevelInfo(userVipData.VipLevel + 1);
            }

            // VipLevel here reads the already updated level, because both callers ran
            // InitializeIfNeed first.
            AddBonusActiveState(state, oldLevel, VipLevel);

            //update acceleration info
            if (state.VipStateActivated)
            {
                GameData.ConstructionData.UpdateAcceleration(UserEditGuard.Current, User.Normalization.Time);
            }

            //update prices
            if (GameData.VipData.VipLevel > oldLevel)
            {
                // Unit dates are refreshed only on an actual level gain, and the refresh receives
                // the undo state.
                User.Units.RefreshNextAvailableDateByVip(state);
            }

            VipLevelChanged.Enqueue();
            return state;
        }

        public void UndoAddPoints(VipUndoState state, int points)
        {
            InitializeIfNeed();
            var userVipData = GameData.VipData;
            // Mirrors AddPoints: the points come off first, and the level is lowered only if the
            // user meets the required level.
            userVipData.VipPoints -= points;
            if (User.Experience.Level < AppModel.Settings.Features.Vip.RequiredUserLevel)
            {
                return;
            }
            UndoApplyPoints(state);
        }

        private void UndoApplyPoints(VipUndoState state)
        {
            var userVipData = GameData.VipData;
            var oldLevel = GameData.VipData.VipLevel;

            while (true)
            {
                var vipLevel = StaticData.Current.VipData.GetVipLevelInfo(userVipData.VipLevel);
                // Drops one level at a time while the current level's threshold exceeds the
                // points. For example, level 4 (500) with 350 points falls to 3 (300) and stops
                // there. The loop also stops when the lookup returns null.
                if (vipLevel != null && vipLevel.PointsToGet > userVipData.VipPoints)
                {
                    userVipData.VipLevel = vipLevel.Level - 1;
                }
                else
                {
                    break;
                }
            }

            RemoveBonusActiveState(state);

            //update acceleration info
            if (state.VipStateActivated)
            {
                GameData.ConstructionData.UpdateAcceleration(UserEditGuard.Current, User.Normalization.Time);
            }

            //update prices
            if (GameData.VipData.VipLevel < oldLevel)
            {
                User.Units.UndoRefreshNextAvailableDateByVip(state);
            }

            VipLevelChanged.Enqueue();
        }

        private void AddBonusActiveState(VipUndoState state, int oldLevel, int newLevel)
        {
            // No bonus is granted when the level did not rise. Otherwise each level gained yields
            // one activator: the first starts a timed state if none is active, and the rest become
            // black market items. For example, going from 2 to 4 with no active state starts one
            // state and adds one item.
            if (newLevel <= oldLevel)
            {
                state.VipStateActivated = false;
                return;
            }
            state.VipStateActivated = false;

            var userVipData = GameData.VipData;
            var activatorsToAdd = newLevel - oldLevel;

            // add timer if user has not
            if (userVipData.ActiveState == null)
            {
                state.VipStateActivated = true;
                ActivateVipStateItem(BonusVipActivatorId);
                activatorsToAdd--;
            }

            // add activator items
            if (activatorsToAdd > 0)
            {
                for (int i = 0; i < activatorsToAdd; i++)
                {
                    state.AddedItems.Add(User.BlackMarket.AddItem(BonusVipActivatorId));
                }
            }
        }

        private void RemoveBonusActiveState(VipUndoState state)
        {
            var userVipData = GameData.VipData;

            if (state.VipStateActivated)
            {
                // Only a state that this record activated is cleared; a state that already existed
                // is left in place.
                userVipData.ActiveState = null;
                GameData.ConstructionData.UpdateAcceleration(UserEditGuard.Current, User.Normalization.Time);
            }

            foreach (var item in state.AddedItems)
            {
                User.BlackMarket.RemoveActiveItem(item);
            }
        }

        public VipUndoState ActivateOrProlongVipStateItem(BlackMarketItem item)
        {
            var state = new VipUndoState();
            InitializeIfNeed();
            // If a state is already active, the item's duration is added to its end time;
            // otherwise a new state starts now. For example, an end of 10:00 plus 3600 seconds
            // becomes 11:00.
            if (HasData && ActiveState != null)
            {
                GameData.VipData.ActiveState.EndTime =
                    GameData.VipData.ActiveState.EndTime.AddSeconds(item.VipActivatorData.DurationSeconds);
                return state;
            }

            ActivateVipStateItem(item);
            return state;
        }

        private void ActivateVipStateItem(int itemId)
        {
            var item = StaticData.Current.BlackMarketData.GetType(itemId);
            // A missing item is logged and skipped, which leaves the active state unchanged.
            if (item == null)
            {
                Log.WarnFormat("Can't find activator [Id: {0}]", itemId);
                return;
            }
            ActivateVipStateItem(item);
        }

        private void ActivateVipStateItem(BlackMarketItem item)
        {
            // The new state runs from the normalization time for the item's duration. It is
            // assigned through the ActiveState setter so that the change event fires.
            var newActiveState = new VipState();
            newActiveState.StartTime = User.Normalization.Time;
            newActiveState.EndTime = User.Normalization.Time.AddSeconds(item.VipActivatorData.DurationSeconds);
            newActiveState.ActivatorId = item.Id;
            ActiveState = newActiveState;
            GameData.ConstructionData.UpdateAcceleration(UserEditGuard.Current, User.Normalization.Time);
        }

        public void UndoActivateOrProlongVipStateItem(VipUndoState state, BlackMarketItem item)
        {
            InitializeIfNeed();
            if (HasData && ActiveState != null)
            {
                // Takes the duration back off the end time. If that leaves the end before the
                // current server time, the state is cleared and acceleration is recomputed.
                GameData.VipData.ActiveState.EndTime =
                    GameData.VipData.ActiveState.EndTime.AddSeconds(-item.VipActivatorData.DurationSeconds);
                if (GameData.VipData.ActiveState.EndTime < AppModel.ServerTime.UtcNow)
                {
                    GameData.VipData.ActiveState = null;
                    GameData.ConstructionData.UpdateAcceleration(UserEditGuard.Current, User.Normalization.Time);
                }
            }
        }

        private void InitializeIfNeed()
        {
            // Creates the VIP data on first use so that the point and state edits have an object
            // to write to.
            if (GameData.VipData == null)
            {
                GameData.VipData = new UserVipData();
            }
        }
    }
}
