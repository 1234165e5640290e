/*
 * Fills a radar summary of raid progress for the level-up track and for the user's current story.
 * Refresh compares the user's highest won raid level with the static maximum. It then finds the
 * current story and step through SideMissionContext.GetCurrentStory and counts how many steps
 * reached so far have their attacking and their defensive locations finished. The view reads the
 * totals and counts as bound properties after each refresh.
 */
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
    public class StoryMapInfoContext : RefreshableContext
    {
        public readonly IntProperty LevelUpCount = new IntProperty();
        public readonly IntProperty LevelUpTotalCount = new IntProperty();
    
        public readonly IntProperty StoryAttackingCount = new IntProperty();
        public readonly IntProperty StoryAttackingTotalCount = new IntProperty();
    
        public readonly IntProperty StoryDefCount = new IntProperty();
        public readonly IntProperty StoryDefTotalCount = new IntProperty();
    
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    
        protected override void Refresh(UserReadGuard user)
        {
            LevelUpTotalCount.Set(StaticData.Current.RaidLevelupLocationMaxLevel);
            LevelUpCount.Set(user.Raids.MaxWonLevel);
    
            var stepAttackingTotalCount = 0;
            var stepDefTotalCount = 0;
    
            int storyId;
            int stepId;
            SideMissionContext.GetCurrentStory(user, out storyId, out stepId);
            var type = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(t => t.StoryId == storyId);
            // With no matching story type the method returns early, so the four story properties
            // keep the values from an earlier refresh and only the level-up pair is updated.
            if (type == null)
            {
                Log.Error("StoryType is null");
                return;
            }
    
            StoryAttackingTotalCount.Set(type.Steps.Count);
            StoryDefTotalCount.Set(type.Steps.Count);
    
            // When the user has no location list, both story counts are still set, to zero.
            if (user.Raids.Locations != null)
            {
                // Locations without StoryInfo are dropped first so the per-step filter below can
                // read StoryInfo without a null check.
                var raidsFromStory = user.Raids.Locations.Where(location => location.StoryInfo != null).ToList();
                // A step counts as done for a kind when none of its locations of that kind is
                // still open, which includes a step with no such location at all. Example: the
                // current step is 2, step 1 has only a closed attacking location and step 2 has an
                // open one. That gives an attacking count of 1 and a defensive count of 2.
                foreach (var step in type.Steps.Where(step => step.StepId <= stepId))
                {
					var stepRaids = raidsFromStory.Where(location => location.StoryInfo.StoryId == step.StoryId && location.StoryInfo.StepId == step.StepId).ToList();
					if (stepRaids.FirstOrDefault(location => location.KindId == RaidLocationKindId.Attacking && !location.Closed) == null)
					{
						stepAttackingTotalCount++;
					}
					if (stepRaids.FirstOrDefault(location => location.KindId == RaidLocationKindId.Defensive && !location.Closed) == null)
					{
						stepDefTotalCount++;
					}
				}
            }

			StoryAttackingCount.Set(stepAttackingTotalCount);
			StoryDefCount.Set(stepDefTotalCount);
        }
    }
}
