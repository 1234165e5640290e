/*
 * Shows quest info for dynamic mine quests. Refresh stops before the shared refresh unless the
 * quest state exists and has a dynamic mine completion; it then sets the collected label and the
 * completion's action type as an int. The form also refreshes on player level changes, shows no
 * icon index and takes its bonuses from the dynamic mine helper.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class DynamicMineQuestContext : QuestBaseContext
    {
        public readonly IntProperty ActionTypeId = new IntProperty();

        public DynamicMineQuestContext(UserRef<QuestState> state) : base(state) { }

        protected override void Refresh(UserReadGuard user)
        {
            if (QuestStateRef.IsNull) { return; }

            var state = QuestStateRef.Get(user);
            var byProgress = user.Quests.GetCompletionByDynamicMine(state);

            if (byProgress == null) { return; }

            base.Refresh(user);

            ProgressText.Set(Localizer.Instance.Localize("forms-commandCenter-dynamicMine-collected"));
            ActionTypeId.Set((int)byProgress.ActionType);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Keeps the base subscriptions and adds level changes to them.
            base.Subscribe(user);
            Subscriber.Enable(user.Experience.OnLevelChanged);
        }

        protected override int? GetIconIndex(UserReadGuard user, QuestState state, Quest quest, SceneObjectType sot)
        {
            return null;
        }

        protected override UserPrize GetQuestBonuses(UserReadGuard user, QuestState questState, Quest quest)
        {
            return QuestsHelper.GetDynamicMineQuestBonuses(user, questState);
        }
    }
}
