/*
 * Activates a wisdom skill at a level the player has already reached, replacing any skills active
 * at that level. Validate checks the feature flag, that the skill exists and is not already
 * active, that the level is reached, and, above level 2, that some skill of the previous level is
 * active. PreEdit removes the skills at that level, adds the new one, recomputes construction
 * acceleration and raises Wisdom.OnChanged. Undo reverses this using the skills PreEdit saved, and
 * Edit only posts a notification.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using JsonProperty = Json.JsonAttribute;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Wisdom.Commands
{
    public class ActivateWisdomSkillCmd : UserEditCmd<ActivateWisdomSkillCmd.Input, Void>
    {
        /// <summary>
        /// These fields carry state between steps. Validate sets the level, PreEdit saves what it
        /// removed and added, and Undo reads them, so the steps must run in that order on one
        /// instance.
        /// </summary>
        private int _requiredLevel;
        private List<UserWisdomSkill> _removedSkills;
        private UserWisdomSkill _added;

        public ActivateWisdomSkillCmd(int id)
       {
            Init(CmdHandlerNames.ActivateWisdomSkill, new Input
            {
                SkillId = id
            });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!AppModel.Settings.Features.WisdomSkills.Enabled)
            {
                throw new ClientLogicException(@"Wisdom skills are disabled");
            }

            var skill = StaticData.Current.WisdomSkillsData.GetSkill(input.SkillId);

            if (skill == null)
            {
                throw new ClientLogicException(@"Requested skill not found");
            }

            if (user.Wisdom.IsSkillActive(input.SkillId))
            {
                throw new ClientLogicException(ErrorCode.WisdomSkills_SkillIsAlreadyActive, @"Skill is already activated");
            }

            _requiredLevel = StaticData.Current.WisdomSkillsData.GetSkillLevel(input.SkillId);

            if (user.Wisdom.Level < _requiredLevel)
            {
                throw new ClientLogicException(ErrorCode.WisdomSkills_WisdomLevelIsLow, @"Wisdom level is less than required for requested skill");
            }

            var prevLevel = _requiredLevel - 1;

            // Level-2 skills have no prerequisite. For example, a skill at level 3 gives prevLevel
            // 2 and needs some level-2 skill active, while a skill at level 2 gives prevLevel 1
            // and skips the check.
            if (prevLevel > 1)
            {
                // The tree is indexed directly, so a missing previous level throws
                // KeyNotFoundException rather than a client error.
                var prevLevelSkills = StaticData.Current.WisdomSkillsData.WisdomSkillTree[prevLevel];
                if (!prevLevelSkills.Skills.Any(prevLevelSkill => user.Wisdom.IsSkillActive(prevLevelSkill.Id)))
                {
                    throw new ClientLogicException(ErrorCode.WisdomSkills_PreviousSkillMustBeSelected, @"Must select any previous wisdom level skill");
                }
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _removedSkills = user.Wisdom.RemoveSkillWithLevel(_requiredLevel);
            _added = user.Wisdom.CrearteAndAddSkill(input.SkillId);

            // Acceleration is recomputed because the set of active skills has changed.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Wisdom.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Void output)
        {
            user.Notifications.WisdomSkillActivated(input.SkillId);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Wisdom.RemoveSkill(_added.Id);
            user.Wisdom.AddSkills(_removedSkills);

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Wisdom.OnChanged.Enqueue();

            return false;
        }

        public class Input
        {
            [JsonProperty("i")]
            public int SkillId;
        }
    }
}
