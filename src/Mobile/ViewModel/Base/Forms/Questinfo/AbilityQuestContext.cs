/*
 * Shows quest info for ability quests. A refresh goes on only when the quest state exists and has
 * an ability completion. It then runs the shared refresh, sets the ability progress label and
 * publishes the completion's ability id as AbilityId.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class AbilityQuestContext : QuestBaseContext
    {
        public readonly IntProperty AbilityId = new IntProperty();

        public AbilityQuestContext(UserRef<QuestState> state) : base(state) { }

        protected override void Refresh(UserReadGuard user)
        {
            if (QuestStateRef.IsNull) { return; }

            var state = QuestStateRef.Get(user);
            var byProgress = user.Quests.GetCompletionByAbility(state);

            if (byProgress == null) { return; }

            base.Refresh(user);
            ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-abilityProgress"));
            // The override below uses only the state, so the quest and scene object type are
            // passed as null; when no id comes back, AbilityId keeps its previous value.
            var iconIndex = GetIconIndex(user, state, null, null);
            if (iconIndex != null) {
                AbilityId.Set(iconIndex.Value);
            }
        }

        protected override int? GetIconIndex(UserReadGuard user, QuestState state, Quest quest, SceneObjectType sot)
        {
            return user.Quests.GetCompletionByAbility(state)?.AbilityId;
        }
    }
}
