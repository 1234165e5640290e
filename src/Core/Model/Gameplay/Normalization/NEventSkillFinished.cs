/*
 * Applies a finished skill research at its event time. The skill's level rises by one, its
 * construction times are cleared, and level and finish events are queued. State tied to certain
 * effect types is refreshed, then a completion notification and a skill change event follow.
 */
using Assets.Core.Model.Gameplay.Skills;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventSkillFinished : NEvent
    {
        readonly Skill _skill;

        public NEventSkillFinished(Skill skill, System.DateTime time)
            : base(time)
        {
            _skill = skill;
        }

        protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
        {
            _skill.ConstructionInfo.Level += 1;
            _skill.ConstructionInfo.ConstructionStartTime = null;
            _skill.ConstructionInfo.ConstructionFinishTime = null;

            _skill.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
            _skill.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            // Only the two speed effects affect construction acceleration, so only they trigger a
            // recompute at this event's time.
            var effectTypeId = _skill.SkillType.EffectTypeId;
            if (effectTypeId == SkillEffectTypeId.TroopsTrainingSpeed || 
                effectTypeId == SkillEffectTypeId.TechnologyResearchSpeed)
            {
                user.ConstructionData.UpdateAcceleration(user, Time);
            }

            if (effectTypeId == SkillEffectTypeId.AdditionalRobberyCount)
            {
                // Level was already incremented, so Level - 1 indexes the new level's row; going
                // from 2 to 3 reads LevelInfos[2]. A zero value skips the robbery date refresh.
                var effectValue = _skill.SkillType.LevelInfos[_skill.ConstructionInfo.Level - 1].EffectValue;
                if (effectValue != 0)
                    user.Units.RefreshNextAvailableRobberyDate();
            }

            user.Notifications.SkillResearchCompleted(_skill, Time);
            user.Skills.OnChanged.Enqueue(_skill);
        }
    }
}
