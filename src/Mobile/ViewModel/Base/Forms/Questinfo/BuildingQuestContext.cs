/*
 * Shows quest info for building quests. After the shared refresh it looks up the building
 * completion and, if there is one, fills the preview level, avatar frame, animation folder and
 * progress text from the required scene object. The overrides below tell the base class which
 * object type and which object the quest points at.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class BuildingQuestContext : QuestBaseContext
    {
        public readonly StringProperty Avatar = new StringProperty();
        public readonly StringProperty AnimationPrefabPath = new StringProperty();
        public readonly IntProperty Level = new IntProperty();

        public BuildingQuestContext(UserRef<QuestState> state) : base(state) { }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            var state = QuestStateRef.Get(user);
            var byProgress = user.Quests.GetCompletionByBuilding(state);

            if (byProgress == null) { return; }

            var requiredObj = RequiredObjRef.Get(user);

            Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(requiredObj.Type, byProgress.Level));

            // The frame is taken for the object's current level, not the level the quest asks for.
            Avatar.Set(requiredObj.Type.GraphicsInfo.GetLevelInfo(requiredObj.Level).FrameName);
            // The folder path is built from the type id, e.g. type 12 gives
            // "Animation/Sector/b_12/".
            AnimationPrefabPath.Set("Animation/Sector/b_" + requiredObj.TypeId + "/");

            // The single-building label is used only when exactly one building is required.
            ProgressText.Set(byProgress.CountRequired == 1
                ? Localizer.Instance.Localize("forms-questInfo-singleBuildingProgress")
                : Localizer.Instance.Localize("forms-questInfo-fewBuildingsProgress"));
        }

        protected override SceneObjectType GetRequiredSceneObjectType(UserReadGuard user, QuestState questState)
        {
            var completionByBuilding = user.Quests.GetCompletionByBuilding(questState);

            // Quests without a building completion have no required type.
            if (completionByBuilding == null)
            {
                return null;
            }

            return StaticData.GetObjectType(completionByBuilding.SotId);
        }

        protected override SceneObject GetRequiredSceneObject(UserReadGuard user, QuestState questState)
        {
            return RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, questState);
        }
    }
}
