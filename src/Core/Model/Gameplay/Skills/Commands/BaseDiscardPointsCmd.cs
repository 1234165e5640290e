/*
 * Shared logic for commands that lower the levels of several skills and return the removed levels
 * as free skill points. Validate checks the request against the read-only user. PreEdit applies
 * the change locally and saves the robbery date it may alter. Undo reverses PreEdit using that
 * saved date, so Undo relies on PreEdit having run on the same instance. Subclasses add the
 * payment in their own overrides and call these.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Skills.Commands
{
    public abstract class BaseDiscardPointsCmd<TOutput> : UserEditCmd<BaseDiscardPointsCmd<TOutput>.Input, TOutput>
    {
        /// <summary>
        /// Robbery availability date as it was before PreEdit, set back as-is by Undo.
        /// </summary>
        private DateTime? _prevNextAvailableRobberyTime;

        protected BaseDiscardPointsCmd(string commandName, Dictionary<int, int> pointsBySkillTypeId)
        {
            EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Skills;
            Init(commandName, new Input
            {
                PointsBySkillTypeId = pointsBySkillTypeId
            });
        }

        /// <summary>
        /// Rejects an empty map, a non-positive count, an unknown skill, a skill whose improvement
        /// is running, or a count above the skill's current level; level 3 allows discarding 1 to
        /// 3.
        /// </summary>
        protected override void Validate(UserReadGuard user, Input input)
        {
            #region Validate

            if (input.PointsBySkillTypeId.Count == 0)
                throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, "Empty discard list sent");

            foreach (var kvp in input.PointsBySkillTypeId)
            {
                if (kvp.Value <= 0)
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, "Zero or negative points to discard sent");

                Skill skill = user.Skills[kvp.Key];
                if (skill == null)
                    throw new ClientLogicException(ErrorCode.Skill_SkillNotFound, $"Skill {kvp.Key} not found");

                if (skill.ConstructionInfo.ConstructionStartTime != null)
                    throw new ClientLogicException(ErrorCode.Skill_CouldNotDiscardPointsFromImprovingSkill, "Could not discard points from improving skill");

                if (kvp.Value <= 0 || skill.ConstructionInfo.Level < kvp.Value)
                    throw new ClientLogicException(ErrorCode.Skill_WrongPointsAmountToDiscard, "Wrong points amount to discard passed");
            }

            #endregion
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            int pointsSum = 0;
            _prevNextAvailableRobberyTime = user.Units.NextAvailableRobberyDate;
            foreach (var kvp in input.PointsBySkillTypeId)
            {
                Skill skill = user.Skills[kvp.Key];
                int oldLevel = skill.ConstructionInfo.Level;
                skill.ConstructionInfo.Level -= kvp.Value;
                pointsSum += kvp.Value;
                // Only skills with the extra-robbery effect move the robbery date; the delta
                // compares the effect at the old and new level, with LevelInfos indexed by level
                // minus one and level 0 meaning no effect.
                if (skill.SkillType.EffectTypeId == SkillEffectTypeId.AdditionalRobberyCount)
                {
                    // Example: effect values 1, 2, 3 and a drop from level 3 to 1 give 3 - 1 = 2,
                    // which refreshes the date; dropping to 0 subtracts nothing.
                    int robberDelta = (int)skill.SkillType.LevelInfos[oldLevel - 1].EffectValue
                                      - (skill.ConstructionInfo.Level == 0
                                           ? 0
                                           : (int)skill.SkillType.LevelInfos[skill.ConstructionInfo.Level - 1].EffectValue);
                    if (robberDelta > 0)
                        user.Units.RefreshNextAvailableRobberyDate();
                }
            }
            // All discarded levels are refunded as points at once, and the discard counter grows
            // by one per command, not per skill.
            user.Skills.Points += pointsSum;
            user.Skills.PointDiscardsCount += 1;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Skills.OnDiscard.Enqueue();
        }

        /// <summary>
        /// Levels and points are restored by adding back, but the robbery date is not recomputed;
        /// it is set back to the value saved in PreEdit.
        /// </summary>
        protected override bool Undo(UserEditGuard user, Input input)
        {
            int pointsSum = 0;
            foreach (var kvp in input.PointsBySkillTypeId)
            {
                Skill skill = user.Skills[kvp.Key];
                skill.ConstructionInfo.Level += kvp.Value;
                pointsSum += kvp.Value;
            }
            user.Units.NextAvailableRobberyDate = _prevNextAvailableRobberyTime;
            user.Skills.Points -= pointsSum;
            user.Skills.PointDiscardsCount -= 1;
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Skills.OnDiscard.Enqueue();
            return false;
        }

        public class Input
        {
            [JsonAttribute("i")] public Dictionary<int, int> PointsBySkillTypeId;
        }
    }
}
