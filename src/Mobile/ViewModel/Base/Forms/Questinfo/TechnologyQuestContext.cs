/*
 * Quest panel for quests completed by a technology. Each refresh sets a fixed technology progress
 * text. The required type comes from the quest's technology completion, and the required object is
 * found through RequiredSceneObjectHelper.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
	public class TechnologyQuestContext : QuestBaseContext
	{
		public TechnologyQuestContext(UserRef<QuestState> state) : base(state)
		{
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			
			// The text is a fixed key and does not depend on any count from the quest.
			ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-technologyProgress"));
		}

		[CanBeNull]
		protected override SceneObjectType GetRequiredSceneObjectType(UserReadGuard user, QuestState questState)
		{
			QuestCompletionByTechnology completionByTechnology = user.Quests.GetCompletionByTechnology(questState);

			// A quest without a technology completion yields null instead of a type lookup.
			return completionByTechnology == null ? null : StaticData.GetObjectType(completionByTechnology.SotId);
		}

		[CanBeNull]
		protected override SceneObject GetRequiredSceneObject(UserReadGuard user, QuestState questState)
		{
			return RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, questState);
		}
	}
}
