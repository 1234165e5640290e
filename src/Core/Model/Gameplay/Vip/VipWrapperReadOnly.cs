/*
 * Read-only VIP view over a user's game data: current level, points, streak and active timed
 * state, plus bonus getters that look up the current level's figures in static VIP data. Every
 * bonus is zero unless VIP data exists and a state is active, so the level grants nothing while no
 * timer runs. VipLevel falls back to 0 when there is no data. ActiveState, DaysInSerie, VipPoints
 * and VipPointsToAddNext read VipData directly, so HasData must be true before calling them.
 * VipWrapper enqueues the two events when the level or the active state changes.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Vip.Data;

namespace Assets.Core.Model.Gameplay.Vip
{
    public abstract class VipWrapperReadOnly
    {
        /// <summary>
        /// The game data is bound once in the constructor, and the VipData inside it may be null
        /// until the editing wrapper creates it.
        /// </summary>
        protected UserGameData GameData;
        protected UserWrapper User;

        /// <summary>
        /// A single logger, named after the declaring class and shared by all instances.
        /// </summary>
        protected static readonly ILog Log =
              LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public UserEvent VipLevelChanged = new UserEvent("VipWrapper.VipLevelChanged");

        public UserEvent VipActiveStateChanged = new UserEvent("VipWrapper.VipActiveStateChanged");

        public bool LevelUpOnSignIn { get; set; }

        public bool HasData
        {
            get { return GameData.VipData != null; }
        }

        protected VipWrapperReadOnly(User user, UserWrapper wrapper)
        {
            GameData = user.GameData.MustBeUpdatable();
            User = wrapper;
        }

        public VipState ActiveState
        {
            get { return GameData.VipData.ActiveState; }
        }

        public int VipLevel
        {
            // Returns 0 when no VIP data exists, so level comparisons work before initialization.
            get { return !HasData ? 0 : GameData.VipData.VipLevel; }
        }

        public int DaysInSerie
        {
            get { return GameData.VipData.DaysInSerie; }
        }

        public int VipPoints
        {
            get { return GameData.VipData.VipPoints; }
        }

        public int VipPointsToAddNext
        {
            get { return GameData.VipData.VipPointsToAddNext; }
        }

        public Resources GetResourcesMiningBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return new Resources(0, 0, 0, 0, 0, 0, 0);
            }

            // The level row is looked up on every call. Credits, uranium and titanite acceleration
            // go in the second to fourth components, and all other components stay 0.
            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return new Resources(0, 
                currentLevel.CreditsProductionAcceleration,
                currentLevel.UraniumProductionAcceleration, 
                currentLevel.TitaniteProductionAcceleration,
                0, 0, 0);
        }

        public int GetCaravanCapacityBonus()
        {
            // Same guard as every bonus getter in this class: with no data or no active state
            // there is no bonus, whatever the level.
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.CaravanCapacityBonus;
        }

        public int GetRobberyCounterBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.RobberyCountBonus;
        }

        public double GetAttackBonus()
        {
            if (!HasData || ActiveState == null) 
            {
                return 0;
            }
					
            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.AttackBonus;
        }

        public double GetDeffenseBonus()
        {
            if(!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.DefenseBonus;
        }

        public double GetTrainingTimeBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.DefenseBonus;
        }

        public double GetSpeedBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.SpeedBonus;
        }

        public double GetDynamicMineSpeedBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.DynamicMineSpeedBonus;
        }

        public double GetCapacityBonus()
        {
            if (!HasData || ActiveState == null)
            {
                return 0;
            }

            var currentLevel = StaticData.Current.VipData.GetVipLevelInfo(GameData.VipData.VipLevel);
            return currentLevel.CapacityBonus;
        }
    }
}
