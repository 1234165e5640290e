/*
 * Supplies the normalization step with the next finished skill research, as a single shared
 * instance created lazily under a lock.
 */
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Skills
{
    public class SkillNormalizable : INormalizable
    {
        private static SkillNormalizable _instance;
        private static readonly object SyncObj = new object();

        public static SkillNormalizable Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if(_instance == null)
                            _instance = new SkillNormalizable();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns null when skills are off or no skill data is loaded; otherwise the event carries
        /// the finish time found, not the time passed in.
        /// </summary>
        public INEvent GetNextEvent(UserEditGuard user, System.DateTime time)
        {
            if (!AppModel.Settings.Features.SkillsEnabled || !user.Skills.HasSkillData)
                return null;

            Skill skill = GetNextFinishedSkill(user, ref time);
            return skill == null ? null : new NEventSkillFinished(skill, time);
        }

        /// <summary>
        /// Narrows time to each accepted finish time, so the result is the earliest one at or
        /// before the given time; e.g. limit 10:00 with finishes 9:50, 9:40, 9:45 picks 9:40.
        /// </summary>
        Skill GetNextFinishedSkill(UserEditGuard user, ref System.DateTime time)
        {
            Skill minSkill = null;
            foreach (Skill skill in user.Skills.Get())
            {
                var finishTime = skill.ConstructionInfo.ConstructionFinishTime;
                if (finishTime == null || finishTime > time)
                    continue;

                minSkill = skill;
                time = finishTime.Value;
            }
            return minSkill;
        }

    }
}
