/*
 * Extends the hero action panel context with skill research. The researching skill counts as one
 * extra slot in the badge totals, and its construction info is added after the base list.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;

namespace Assets.Mobile.ViewModel.Nords.Controls.ActionPanel
{
    public class NordsActionPanelHeroContext : ActionPanelHeroContext
    {
        public readonly ActionPanelSkillContext Skill = new ActionPanelSkillContext();

        protected override void GetBageInfo(UserReadGuard user, out int totalCount, out int usedCount)
        {
            base.GetBageInfo(user, out totalCount, out usedCount);
            //add the element here
            totalCount++;
            var skill = user.Skills.ResearchingSkill;
            // The extra slot counts as used only when a skill is being researched and its
            // construction is in progress. Otherwise the badge shows that slot as free.
            if (skill != null && skill.ConstructionInfo != null && skill.ConstructionInfo.IsInProgress)
            {
                usedCount++;
            }
        }

        protected override IEnumerable<ConstructionObjInfo> GetConstructionObjInfos(UserReadGuard user)
        {
            foreach (var objInfo in base.GetConstructionObjInfos(user))
            {
                yield return objInfo;
            }
            var skill = user.Skills.ResearchingSkill;
            if (skill != null)
            {
                yield return skill.ConstructionInfo;
            }
        }
    }
}
