/*
 * Starts the research of a skill's next level for one skill point. Only one skill may be under
 * improvement at a time. PreEdit creates the skill locally when the user does not have it yet.
 * Edit replaces the local state with the Skill in the Output and schedules a local notification
 * for its finish time. The level itself is not raised here; only start and finish times are set.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Skills.Commands
{
    public class ImproveSkillCmd : UserEditCmd<ImproveSkillCmd.Input, ImproveSkillCmd.Output>
    {
        public ImproveSkillCmd(int skillTypeId)
        {
            EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Skills;
            Init("ImproveSkill", new Input {SkillTypeId = skillTypeId});
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            #region Validate

            // Exactly zero points is rejected; one point is spent per command.
            if (user.Skills.Points == 0)
                throw new ClientLogicException(ErrorCode.Skill_NotEnoughSkillPoints, "Not enough skill points to improve skill");

            // Any skill with a start time blocks a new improvement, not just this one.
            if (user.Skills.Get().Any(s => s.ConstructionInfo.ConstructionStartTime != null))
                throw new ClientLogicException(ErrorCode.Skill_SkillImprovementInProgress, "Skill improvement already in progress");

            Skill skill = user.Skills[input.SkillTypeId];
            if (skill == null)
            {
                SkillType type = StaticData.Current.SkillData.GetSkillType(input.SkillTypeId);
                if (type == null)
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid skill type");

                // A missing skill is a first level: its type must exist and each required skill
                // must be present at or above its required level; a null RequiredSkills list means
                // no requirement.
                if (type.RequiredSkills != null && type.RequiredSkills.Any(rq =>
                {
                    Skill s = user.Skills[rq.SkillTypeId];
                    return s == null || s.ConstructionInfo.Level < rq.RequiredLevel;
                }))
                    throw new ClientLogicException(ErrorCode.Skill_RequiredSkillMissing, "Required skill missing");
            }
            else
            {
                // LevelInfos holds one entry per level, so a skill at level 5 with five entries is
                // at its maximum.
                if (skill.ConstructionInfo.Level + 1 > skill.SkillType.LevelInfos.Length)
                    throw new ClientLogicException(ErrorCode.Skill_MaximumLevelReached, "Skill maximum level reached");
            }

            #endregion
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            Skill skill = user.Skills[input.SkillTypeId] ?? user.Skills.MakeAndAdd(input.SkillTypeId);
            int newLevel = skill.ConstructionInfo.Level + 1;
            DateTime time = user.Normalization.Time;
            // The duration comes from the level being researched, e.g. going from level 2 to 3
            // uses level 3's ImprovementSeconds, and the finish time is normalized.
            DateTime finishTime = Normalizer.NormalizeTime(time.AddSeconds(skill.SkillType.GetLevelInfo(newLevel).ImprovementSeconds));
            skill.ConstructionInfo.ConstructionStartTime = time;
            skill.ConstructionInfo.ConstructionFinishTime = finishTime;
            user.Skills.Points -= 1;
            user.Skills.OnChanged.Enqueue(skill);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            Skill skill = user.Skills[input.SkillTypeId];
            if (skill == null)
                user.Skills.Add(output.Skill);
            else
                skill.Update(user, output.Skill);
            user.Skills.OnChanged.Enqueue(skill);
            if (output.Skill.ConstructionInfo.ConstructionFinishTime is DateTime finishTime)
                AppModel.LocalNotifications.ScheduleSkill(input.SkillTypeId, finishTime);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            Skill skill = user.Skills[input.SkillTypeId];
            // A level 0 skill has no completed level, so it is removed from the list; the times
            // and the spent point are reset in every case.
            if (skill.ConstructionInfo.Level == 0)
            {
                user.Skills.Remove(input.SkillTypeId);
            }
            skill.ConstructionInfo.ConstructionStartTime = null;
            skill.ConstructionInfo.ConstructionFinishTime = null;
            user.Skills.Points += 1;
            user.Skills.OnChanged.Enqueue(skill);
            return false;
        }

        public class Input
        {
            [JsonAttribute("i")] public int SkillTypeId;
        }

        public class Output
        {
            [JsonAttribute("s")] public Skill Skill;
        }
    }
}
