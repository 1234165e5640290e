/*
 * Quest panel for quests completed by training troops. Each refresh runs the base refresh, then
 * reads the troops completion to choose the progress text and to publish the troop category in
 * TroopCategoryId. The required type comes from the completion's TroopsTypeId, and the required
 * object is looked up from that type. OnOpenUnitInfo opens the unit info form for ObjectType.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class TroopsQuestContext : QuestBaseContext
    {
	    /// <summary>
	    /// Holds, as an int, the category that TroopsItemHelper derives from the quest's troop type
	    /// id; it is updated on each refresh.
	    /// </summary>
	    public readonly IntProperty TroopCategoryId = new IntProperty();
	    
	    public TroopsQuestContext(UserRef<QuestState> state) : base(state)
        {
        }
        
        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

	        QuestState qState = QuestStateRef.Get(user);
	        
	        var quest = user.Quests.GetCompletionByTroops(qState);
	        // A required count of exactly 1 uses the single-train wording; any other count uses
	        // the common progress text.
	        ProgressText.Set(quest.CountRequired == 1 ? Localizer.Instance.Localize("forms-questInfo-trainTroopProgress") : Localizer.Instance.Localize("forms-questInfo-commonProgress"));
	        
	        TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType((int)quest.TroopsTypeId));
        }
        
        [CanBeNull]
		protected override SceneObjectType GetRequiredSceneObjectType(UserReadGuard user, QuestState questState)
        {
	        QuestCompletionByTroops completionByTroops = user.Quests.GetCompletionByTroops(questState);

	        return completionByTroops == null ? null : StaticData.GetObjectType((int)completionByTroops.TroopsTypeId);
        }
        
        protected override SceneObject GetRequiredSceneObject(UserReadGuard user, QuestState questState)
        {
	        // Reuses the type lookup, so a quest without a troops completion passes null to the
	        // helper.
	        return RequiredSceneObjectHelper.GetTroopsQuestSceneObject(user, GetRequiredSceneObjectType(user, questState));
        }

        public void OnOpenUnitInfo()
        {
	        AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(ObjectType));
        }
    }
}
