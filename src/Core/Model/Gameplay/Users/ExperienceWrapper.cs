using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Vip;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Read-only view of level, experience and skill bonuses; the writable subclass changes Level
    /// and Experience through the same AccountData.
    /// </summary>
    public abstract class ExperienceWrapperReadOnly
    {
	    protected readonly UserAccount AccountData;
		protected readonly UserSkillData SkillData;

	    protected readonly UserWrapper User;

        public UserEvent OnChanged = new UserEvent("Experience.OnChanged");
        public UserEvent OnLevelChanged = new UserEvent("Experience.OnLevelChanged");

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected ExperienceWrapperReadOnly(User user, UserWrapper wrapper)
        {
	        AccountData = user.GameData.Account.MustBeUpdatable();
	        SkillData = user.GameData.SkillData.MustBeUpdatable();

            User = wrapper;
        }


        public int Level
        {
            get { return AccountData.Level; }
        }

        /// <summary>
        /// Set by LevelUp to the level before raising; DownLevel clears it to null.
        /// </summary>
        public int? OldLevel { get; protected set; }

        public long Experience
        {
            get { return AccountData.Experience; }
        }

		public bool IsUserUnderNoviceProtection()
		{
			// Active protection effects rule out novice protection.
			var isUserUnderProtection = User.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserFullProtection) ||
			                            User.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserProtectionIntelligence);

			// Account age is measured from the normalization time, not the device clock.
			var result = AppModel.Settings.Features.Unit.NoviceProtectionEnabled &&
					(User.Normalization.Time - User.Stats.RegistratinTime).TotalDays <= StaticData.Current.NoviceUserDays &&
					User.Experience.Level <= StaticData.Current.NoviceUserLevel &&
					!isUserUnderProtection;

		    return result;
		}

		/// <summary>
		/// Points for building or learning the object at its level, or the next level when
		/// forNextLevel. Returns 0 past LevelsCount. Throws for null and for types that are neither
		/// building nor technology.
		/// </summary>
		public int GetPoints(SceneObject sceneObject, bool forNextLevel)
        {
            if (sceneObject == null) 
                throw new ArgumentNullException("sceneObject");

            var level = sceneObject.Level;

            if (forNextLevel)
            {
                level++;
                var info = sceneObject.Type.SaleableInfo;
                if (info.LevelsCount < level)
                    return 0;
            }

            var isBuilding = sceneObject.Type.IsBuilding;
            var isFunctionalBuilding = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
            var applyOccupiedBuildingBonus = isBuilding && !sceneObject.Type.BuildingInfo.NotApplyBonusForBuilding;

            var isTechnology = sceneObject.Type.IsTechnology;
            var isWithDrawingTechnology = isTechnology && User.Technologies.TechnologyRequiresDrawings(sceneObject.Type);

            if (!isTechnology && !isBuilding)
                throw new System.InvalidOperationException("Method could add points for buildings or technologies only");

            // Level 1 is the first build or learning; anything higher is an upgrade.
            var isUpgrade = level > 1;

            var data = StaticData.Current.UserLevelData;
            var pointsToAdd = 0;
            if (isBuilding)
            {
                if (isFunctionalBuilding && !isUpgrade)
                {
                    pointsToAdd = data.BuildingFunctionalPoints;
                }

                if (isFunctionalBuilding && isUpgrade)
                {
                    pointsToAdd = data.BuildingFunctionalUpgradePoints;
                }

                if (!isFunctionalBuilding)
                {
                    var buildingInfo = sceneObject.Type.BuildingInfo;
                    // A building without DefensiveKind counts as Wall, so it falls to the
                    // footprint branch.
                    var defenciveType = buildingInfo.DefensiveKind != null ? buildingInfo.DefensiveKind.Value : DefensiveKind.Wall;
                    var price = User.Shop.GetPrice(sceneObject.Type, level, false);
                    if (defenciveType == DefensiveKind.Gate || defenciveType == DefensiveKind.Abatis ||
                        defenciveType == DefensiveKind.Tower || defenciveType == DefensiveKind.DefenseObjects ||
                        defenciveType == DefensiveKind.Road)
                    {
                        // One point per 5 gold, truncated: 23 gold gives 4 points.
                        pointsToAdd = (int)(price.GoldMoney/5.0);
                    }
                    else
                    {
                        // Points equal the footprint area, e.g. 3 by 2 gives 6. Without a gold
                        // price or both sizes, the result is 0.
                        if (price.GoldMoney > 0 && sceneObject.Type.GraphicsInfo.SizeX.HasValue &&
                            sceneObject.Type.GraphicsInfo.SizeY.HasValue)
                        {
                            pointsToAdd = sceneObject.Type.GraphicsInfo.SizeX.Value*sceneObject.Type.GraphicsInfo.SizeY.Value;
                        }
                    }
                }

                // NotApplyBonusForBuilding overrides every building branch above.
                if (!applyOccupiedBuildingBonus)
                {
                    pointsToAdd = 0;
                }
            }

            // For a type that is both, technology points overwrite building points.
            if (isTechnology)
            {
                if (isUpgrade)
                {
                    pointsToAdd = data.TechnologyUpgradePoints;
                }
                else
                {
                    pointsToAdd = isWithDrawingTechnology
                                      ? data.TechnologyWithDrawingsLearnedPoints
                                      : data.TechnologyLearnedPoints;
                }
            }

            return pointsToAdd;
        }

        /// <summary>
        /// PointsForLevel[Level] is the threshold for level Level+1. Returns 0 at or beyond the
        /// last threshold.
        /// </summary>
        public long GetNeededExperience()
        {
            var data = StaticData.Current.UserLevelData;
            if (Level >= data.PointsForLevel.Length)
                return 0;
            var exp = data.PointsForLevel[Level] - Experience;
            return exp;
        }

        public double GetResourcesConsumptionBonus()
        {
            var resourcesConsumptionBonus = GetBonus(SkillEffectTypeId.TroopsResourcesConsumtion);
            return resourcesConsumptionBonus;
        }

        public double GetMutationCostBonus()
        {
            return GetBonus(SkillEffectTypeId.MutationCost);
        }

		public int GetAdditionalRobberyCountBonus()
		{
			// The skill sum is truncated before the alliance bonus is added, so 1.7 becomes 1.
			var extraRobberyCountSkill = (int) GetBonus(SkillEffectTypeId.AdditionalRobberyCount);

			extraRobberyCountSkill += User.Alliance
				.Tactics
				.GetActiveBonusesValueByType(AllianceEffectsStaticData.AllianceEffectBonusType.ExtraDailyRobberies);

			return extraRobberyCountSkill;
		}

        public int GetAdditionalOccupiedLocationsBonus()
        {
            return (int)GetBonus(SkillEffectTypeId.OccupiedLocationsLimit);
        }

        /// <summary>
        /// Sums EffectValue over all matching skills. Skill levels are 1-based, hence
        /// LevelInfos[level - 1]; level 0 adds nothing. Returns 0 without skill data.
        /// </summary>
        private double GetBonus(SkillEffectTypeId skillEffectTypeId)
        {
            if (SkillData == null)
                return 0;
            var result = 0d;
            var skillsWithBonus = SkillData.Skills.Where(skill => skill.SkillType.EffectTypeId == skillEffectTypeId);
            foreach (var skillWithBonus in skillsWithBonus)
            {
                result += skillWithBonus.ConstructionInfo.Level != 0 ? skillWithBonus.SkillType.LevelInfos[skillWithBonus.ConstructionInfo.Level - 1].EffectValue : 0;
            }
            return result;
        }

        /// <summary>
        /// Summed training speed bonus keyed by affected type id. Returns null without skill data
        /// and an empty map when no skill applies. Skills at level 0 or with no affected types are
        /// skipped.
        /// </summary>
        public Dictionary<int, double> GetTroopsTrainingBonus()
        {
	        if (SkillData == null)
				return null;

            var bonuses = new Dictionary<int, double>();
            var skillsWithBonus = SkillData.Skills.Where(s => s.SkillType.EffectTypeId == SkillEffectTypeId.TroopsTrainingSpeed && s.SkillType.AffectedTypes != null && s.ConstructionInfo.Level > 0);
            foreach (var skillWithBonus in skillsWithBonus)
            {
                var effectValue = skillWithBonus.SkillType.GetLevelInfo(skillWithBonus.ConstructionInfo.Level).EffectValue;
                foreach (var affectedType in skillWithBonus.SkillType.AffectedTypes)
                {
                    if (!bonuses.ContainsKey(affectedType))
                    {
                        bonuses.Add(affectedType, effectValue);
                    }
                    else
                    {
                        bonuses[affectedType] = bonuses[affectedType] + effectValue;
                    }
                }
            }

            return bonuses;
        }

        public double GetTechnologyResearchSpeedBonus(UserReadGuard cx)
        {
            var bonus = GetBonus(SkillEffectTypeId.TechnologyResearchSpeed);
            return bonus;
        }
    }

    public class ExperienceWrapper : ExperienceWrapperReadOnly
    {
        public new int? OldLevel
        {
            get
            {
                return base.OldLevel;
            }
            set
            {
                base.OldLevel = value;
            }
        }

        public new long Experience
        {
            get { return AccountData.Experience; }
            set { AccountData.Experience = value; }
        }

        public ExperienceWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        public void AddPointsForObject(SceneObject sceneObject)
        {
            var count = GetPoints(sceneObject, false);
            AddPoints(count, true);
        }

        //************EXPERIENCE METHODS***************

        public LevelUpUndoState AddPoints(long amount, bool addToTournament)
        {
            // Negative amounts log a warning and return null without changing anything.
            if (amount < 0)
            {
                Log.WarnFormat("Negative experience points amount to add");
                return null;
            }

            Experience += amount;
            if (addToTournament)
            {
                User.GlobalEvents.ExperienceGained(amount);
            }

            // Returns undo state only when at least one level is gained, otherwise null.
            var levelsUp = 0;
            var size = StaticData.Current.UserLevelData.PointsForLevel.Length;
            // PointsForLevel[n - 1] is the experience needed for level n, so several levels can be
            // gained at once. With thresholds 0, 100, 250, 500, level 2 and 260 experience, level
            // 3 is reached and the loop stops at 500.
            for (var nextLevel = Level + 1; nextLevel <= size; nextLevel++)
            {
                if (StaticData.Current.UserLevelData.PointsForLevel[nextLevel - 1] <= Experience)
                {
                    levelsUp++;
                }
                else
                {
                    break;
                }
            }
            LevelUpUndoState result = null;
            if (levelsUp > 0)
            {
                result = LevelUp(levelsUp);
            }

            // Enqueued after any OnLevelChanged raised by LevelUp.
            OnChanged.Enqueue();
            return result;
        }

        /// <summary>
        /// Subtracts experience and always reports the negative amount to global events. Levels
        /// drop while the current level's threshold exceeds experience, and the rewards in
        /// rewardState are undone.
        /// </summary>
        public void RemovePoints(LevelUpUndoState rewardState, long amount)
        {
            if (amount < 0)
            {
                Log.WarnFormat("Negative experience points amount to add");
                return;
            }

            Experience -= amount;
            User.GlobalEvents.ExperienceGained(-amount);

            var levelsDown = 0;
            for (var curLevel = Level; curLevel >= 0; curLevel--)
            {
                if (StaticData.Current.UserLevelData.PointsForLevel[curLevel - 1] > Experience)
                {
                    levelsDown++;
                }
                else
                {
                    break;
                }
            }
            if (levelsDown > 0)
            {
                DownLevel(rewardState, levelsDown);
            }
        }

        private LevelUpUndoState LevelUp(int numberOfLevels)
        {
            OldLevel = AccountData.Level;
            AccountData.Level += numberOfLevels;

            // The prize covers every level from the old level plus one through the new level, so
            // skipped levels are all rewarded.
            var prize = StaticData.Current.UserLevelData.GetPrize(OldLevel.Value + 1, AccountData.Level);

            // Holds what DownLevel needs to reverse the prize and VIP changes.
            var result = new LevelUpUndoState();
            result.RewardState = User.Shop.GivePrize(prize);
            result.VipState = User.Vip.OnUserLevelUp();

            AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);
            OnLevelChanged.Enqueue();
            return result;
        }

        private void DownLevel(LevelUpUndoState undoState, int numberOfLevels)
        {
            var oldLevel = AccountData.Level;
            AccountData.Level -= numberOfLevels;
            OldLevel = null;

            // Covers exactly the levels lost, mirroring the range granted in LevelUp.
            var prize = StaticData.Current.UserLevelData.GetPrize(AccountData.Level + 1, oldLevel);

            // Only the parts recorded at level-up are undone.
            if (undoState.RewardState != null)
            {
                User.Shop.UndoGivePrize(undoState.RewardState, prize);
            }

            if (undoState.VipState != null)
            {
                User.Vip.OnUndoUserLevelUp(undoState.VipState);
            }

            AppModel.UserNotes.UpdateLevel(AppModel.UserId, AccountData.Level);
            OnLevelChanged.Enqueue();
        }
    }
}
