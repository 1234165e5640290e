/*
 * Chooses the icon for a quest row and fills the matching properties. The branches are tried in
 * order: achievement, a required scene object, an ability completion, then a dynamic mine
 * completion. Only the first match sets its own fields. The category icon is set after the
 * branches whenever state and quest are present.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class QuestIconContext : SimpleContext
    {
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
        public readonly IntProperty GeneralIconTypeId = new IntProperty();
        public readonly IntProperty CategoryIconId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();//AchievementIconId
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

        public void Set(UserReadGuard user, QuestState state, Quest quest, SceneObject requiredSceneObject)
        {
            // A null state or quest leaves every property untouched, including the category icon.
            if(state == null || quest == null)
                return;

            // Both completions are looked up before the branch is chosen; each is used only if the
            // branches before it did not match.
            var abilityCompletion = user.Quests.GetCompletionByAbility(state);
            var dynamicMineCompletion = user.Quests.GetCompletionByDynamicMine(state);
            if (QuestItemHelper.CheckIfIsAchievement(state.Completions))
            {
                var statsCompletion = user.Quests.GetCompletionByStats(state);
                // Without a stats completion, the state's prototype id is cast to StatsTypeId and
                // used as the icon index; otherwise the completion's stats type is used.
                var iconIndex = (int) (statsCompletion == null ? (StatsTypeId) state.PrototypeId : statsCompletion.StatsTypeId);
                IconIndex.Set(iconIndex);
                GeneralIconTypeId.Set(3);//MetaQuestGeneralTypeId.Achievement
            }
            else if (requiredSceneObject != null)
            {
                // The general type comes from the scene object's type, and the level from what the
                // quest requires of that object.
                GeneralIconTypeId.Set((int)QuestItemHelper.GetGeneralTypeId(requiredSceneObject.Type));                
                ObjectType.Set(requiredSceneObject.Type);
               
                Level.Set(QuestsHelper.GetRequiredBuildingLevel(user, state, requiredSceneObject));
            }
            else if (abilityCompletion != null)
            {
                GeneralIconTypeId.Set(4);//MetaQuestGeneralTypeId.Ability
                // The ability id lets the view pick the icon of that specific ability.
                AbilityId.Set(abilityCompletion.AbilityId);
            }
            else if (dynamicMineCompletion != null)
            {
                // This branch sets only the general type; no other id is filled.
                GeneralIconTypeId.Set(5);//ResourceFarm
            }

            CategoryIconId.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, state));
        }
    }
}
