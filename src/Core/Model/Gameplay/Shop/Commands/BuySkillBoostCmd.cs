/*
 * Buys an instant boost for a skill whose construction has both a start and a finish time; the
 * request identifies the skill by its type id. PreEdit saves both times, then ends the skill now
 * or pulls its window earlier by the black-market item's seconds. It then marks the skill
 * InstantFinish and cancels its reminder. Undo restores the saved times, clears InstantFinish and
 * reschedules the reminder at the old finish time.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Skills;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuySkillBoostCmd : BuyBoostCmd
    {
        DateTime _prevStartTime;
        DateTime _prevFinishTime;

        UserRef<Skill> _skillRef;

        public BuySkillBoostCmd(UserRef<Skill> skillRef, int? blackMarketItemId = null) : base(blackMarketItemId)
        {
            _skillRef = skillRef;
        }

        protected override void FillInput(UserReadGuard user, BuyBoostCmd.Input input)
        {
            Skill skill = _skillRef.Get(user);

            input.ObjectId = skill.TypeId;
            input.TypeId = BoostTypeId.InstantSkill;
        }

        protected override void Validate(UserReadGuard user, BuyBoostCmd.Input input)
        {
            base.Validate(user, input);

            var skill = _skillRef.Get(user);
            if (!skill.ConstructionInfo.ConstructionStartTime.HasValue
                || !skill.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Skill_SkillInstantIsNotInProgress, "Skill instant is not in progress");
            }

            // Resources are checked only when no black-market item is used.
            if (!input.BlackMarketItemId.HasValue && !user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditGuard user, BuyBoostCmd.Input input)
        {
            Skill skill = _skillRef.Get(user);

            _prevStartTime = skill.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = skill.ConstructionInfo.ConstructionFinishTime.Value;

            // The branch follows input.BlackMarketItemId; when an id is present, Item supplies the
            // boost seconds.
            if (!input.BlackMarketItemId.HasValue)
            {
                skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            }
            else
            {
                // Example: finish 18:00 and an item worth 3600 seconds gives 17:00. If now is
                // 17:30 or later the skill ends now; otherwise the start also moves back one hour.
                var finishTime = _prevFinishTime.AddSeconds(-Item.BoostData.TimeSeconds);
                if (finishTime <= user.Normalization.Time)
                {
                    skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                }
                else
                {
                    skill.ConstructionInfo.ConstructionFinishTime = finishTime;
                    skill.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-Item.BoostData.TimeSeconds);
                }
            }
            // InstantFinish is set in every branch, even when only part of the time was removed.
            skill.ConstructionInfo.InstantFinish = true;

            AppModel.LocalNotifications.CancelSkill(skill.TypeId);

            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, BuyBoostCmd.Input input)
        {
            Skill skill = _skillRef.Get(user);

            skill.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            skill.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            // Undo always clears the flag rather than restoring a saved value.
            skill.ConstructionInfo.InstantFinish = false;
            AppModel.LocalNotifications.ScheduleSkill(skill.TypeId, _prevFinishTime);

            return base.Undo(user, input);
        }

    }
}
