/*
 * Buys a wisdom level above the player's current one and activates a skill from it. Validate
 * requires the feature to be on, the skill to be known, its level to be above the current wisdom
 * level and at least 3, some skill of the previous level to be active, and enough resources for
 * that level's price. It saves the level and its static data for the later steps. PreEdit charges
 * the price, raises Wisdom.Level, adds the skill, recomputes acceleration and raises OnChanged,
 * and Undo reverses each step.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.Model.Network.GameServer;
using Json;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Wisdom.Commands
{
    public class BuyWisdomSkillCmd : UserEditCmd<BuyWisdomSkillCmd.Input, Void>
    {
        /// <summary>
        /// Set in Validate and read by PreEdit and Undo.
        /// </summary>
        private int _level;
        private WisdomLevel _wisdomLevel;

        public BuyWisdomSkillCmd(int id)
        {
            Init(CmdHandlerNames.BuyWisdomSkill, new Input()
            {
                SkillId = id,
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

            _level = StaticData.Current.WisdomSkillsData.GetSkillLevel(input.SkillId);

            if (user.Wisdom.Level >= _level)
            {
                throw new ClientLogicException(ErrorCode.WisdomSkills_SkillIsAlreadyAvailable, @"Skill is already available");
            }

            var prevLevel = _level - 1;

            // A skill at level 2 gives prevLevel 1 and is rejected as not buyable. A skill at
            // level 3 needs some level-2 skill active.
            if (prevLevel > 1)
            {
                var prevLevelSkills = StaticData.Current.WisdomSkillsData.GetLevel(prevLevel);
                if (!prevLevelSkills.Skills.Any(s => user.Wisdom.IsSkillActive(s.Id)))
                {
                    throw new ClientLogicException(ErrorCode.WisdomSkills_PreviousSkillMustBeSelected, @"Must select any previous wisdom level skill");
                }
            }
            else
            {
                throw new ClientLogicException(ErrorCode.WisdomSkills_SecondSkillLevelCantBeBought, @"Second wisdom level cant be bought");
            }

            // The price is that of the skill's own level, not of the previous level.
            _wisdomLevel = StaticData.Current.WisdomSkillsData.GetLevel(_level);

            if (!user.Resources.IsEnough(_wisdomLevel.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, @"Not enough resources");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_wisdomLevel.Price);
            user.Wisdom.Level = _level;
            // The returned skill is not kept. Undo removes the skill by the input id instead.
            user.Wisdom.CrearteAndAddSkill(input.SkillId);

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Wisdom.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Void output)
        {
            user.Notifications.WisdomSkillActivated(input.SkillId);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_wisdomLevel.Price);
            // The level is restored as one below the bought level, not as a saved earlier value.
            user.Wisdom.Level = _level - 1;
            user.Wisdom.RemoveSkill(input.SkillId);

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
