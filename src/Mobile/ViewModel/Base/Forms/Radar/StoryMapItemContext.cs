/*
 * Drives one node of the radar map, which is either a level-up raid level or a step of a story.
 * The caller picks the kind through one of the two Set overloads before refreshing. Subscribe
 * limits refreshes to location and quest changes tied to this node's story step. Refresh derives
 * the node state and, for story steps, separate attacking and defensive states. OnClick opens the
 * side mission form or the level-up popup, depending on the kind.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
    public class StoryMapItemContext : RefreshableContext
    {
        /// <summary>
        /// These values are stored as ints in State, AttackingStateId and DefensiveStateId and cast
        /// back in OnClick, so reordering them changes the stored numbers.
        /// </summary>
        public enum MapItemState
        {
            Closed = 0,
            Opened,
            Unavailable
        }
    
        public readonly IntProperty State = new IntProperty((int) MapItemState.Unavailable);
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsStory = new BoolProperty();
        public readonly BoolProperty AllLocationsClosed = new BoolProperty();
        public readonly BoolProperty IsLast = new BoolProperty();
        public readonly IntProperty Index = new IntProperty();
        public readonly IntProperty AttackingStateId = new IntProperty();
        public readonly IntProperty DefensiveStateId = new IntProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty StoryMissionName = new StringProperty();
        public readonly IntProperty StoryLevel = new IntProperty();
    
        public int StoryId { get; private set; }
        public int StepId { get; private set; }
        
        /// <summary>
        /// Level-up nodes use the level itself as their index and do not set IsStory, StoryId or
        /// StepId.
        /// </summary>
        public StoryMapItemContext Set(int level)
        {
            Level.Set(level);
    
            Index.Set(level);
            
            return this;
        }
    
        /// <summary>
        /// Story nodes show the same name in Title and StoryMissionName; IsStory is never reset, so
        /// a context set this way stays a story node.
        /// </summary>
        public StoryMapItemContext Set(int level, int storyId, int stepId, int index, string name)
        {
            Level.Set(level);
            StoryId = storyId;
            StepId = stepId;
            IsStory.Set(true);
            Index.Set(index);
            Title.Set(name);
            StoryMissionName.Set(name);
            return this;
        }
    
        protected override void Subscribe(UserReadGuard user)
        {
            // The predicates limit refreshes to events about this node's story and step; a quest
            // state counts when any of its completions points at that raid location.
            Subscriber.Enable(user.Raids.LocationChanged, location => location.StoryInfo != null && location.StoryInfo.StoryId == StoryId && location.StoryInfo.StepId == StepId);
            Subscriber.Enable(user.Quests.QuestStateChanged, state => state.Completions.FirstOrDefault(completion => completion.RaidLocation != null && completion.RaidLocation.StoryId == StoryId && completion.RaidLocation.StepId == StepId) != null);
        }
    
        protected override void Refresh(UserReadGuard user)
        {
            var maxMissionLevel = user.Raids.MaxWonLevel;
            var raids = user.Raids.Locations;
            if (IsStory)
            {
                var stepState = GetMapItemState(user, StepId);
                State.Set((int) stepState);
                StoryLevel.Set(StepId);
                // A null location list leaves storyRaids null, which GetStoryLocationsState
                // reports as Unavailable.
                var storyRaids = raids == null ? null : raids.Where(location => location.StoryInfo != null && location.StoryInfo.StoryId == StoryId && location.StoryInfo.StepId == StepId).ToList();
                var attackingState = GetStoryLocationsState(stepState, storyRaids, RaidLocationKindId.Attacking);
                var defError = GetStoryLocationsState(stepState, storyRaids, RaidLocationKindId.Defensive);
                AttackingStateId.Set((int) attackingState);
                DefensiveStateId.Set((int) defError);
                AllLocationsClosed.Set(attackingState == MapItemState.Closed && defError == MapItemState.Closed);
            }
            else
            {
                // Levels up to the highest won one are finished, and only the next level can be
                // opened, and only while a location of that level exists. Example with MaxWonLevel
                // 3: level 3 is Closed, level 4 is Opened if a level-4 location is present, and
                // level 5 is Unavailable.
                if (Level <= maxMissionLevel)
                {
                    State.Set((int) MapItemState.Closed);
                }
                else if (raids != null && raids.FirstOrDefault(location => location.Level == Level) != null && Level == maxMissionLevel + 1)
                {
                    State.Set((int) MapItemState.Opened);
                }
                else
                {
                    State.Set((int) MapItemState.Unavailable);
                }
                IsLast.Set(Level == StaticData.Current.RaidLevelupLocationMaxLevel);
            }
        }
    
        public void OnClick()
        {
            var mapState = (MapItemState)State.Value;
            if (IsStory)
            {
                AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
                    {
                        StoryId = StoryId,
                        StepId = StepId,
                        DisplayFirstPage = true
                    });
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.LevelUpMissionPopup, new LevelUpMissionContext.State
                    {
                        Level = Level,
                        ItemState = mapState
                    });
            }
        }
    
        private static MapItemState GetMapItemState(UserReadGuard user, int stepId)
        {
            int storyId, currentStepId;
            var isStepCompleted = false;
            UserStoryInfo storyInfo;
			// Completion is read from the user's current story, not from this node's StoryId. It
			// stays false when the current story, the story data or its entry cannot be found.
			if (SideMissionContext.GetCurrentStory(user, out storyId, out currentStepId) && user.Raids.StoryData != null && user.Raids.StoryData.StoryInfoById.TryGetValue(storyId, out storyInfo))
			{
				isStepCompleted = storyInfo.CompletedStep == currentStepId;
			}
			
			// Steps before the current one are Closed, the current step is Closed only once
			// completed, and later steps are Unavailable.
			if (stepId < currentStepId)
			{
				return MapItemState.Closed;
			}
			if (stepId == currentStepId)
			{
				return isStepCompleted ? MapItemState.Closed : MapItemState.Opened;
			}
			return MapItemState.Unavailable;
        }
    
        public static MapItemState GetStoryLocationsState(MapItemState stepState, IEnumerable<RaidLocation> storyRaids, RaidLocationKindId kindId)
        {
            // A kind is Opened while any of its locations is still open and Closed otherwise,
            // including when the step has no location of that kind. A Closed step can therefore
            // still show an Opened kind.
            if (stepState == MapItemState.Unavailable || storyRaids == null)
            {
                return MapItemState.Unavailable;
            }
            foreach (var location in storyRaids)
            {
                if (location.KindId == kindId && !location.Closed)
                {
                    return MapItemState.Opened;
                }
            }
            return MapItemState.Closed;
        }
    }
}
