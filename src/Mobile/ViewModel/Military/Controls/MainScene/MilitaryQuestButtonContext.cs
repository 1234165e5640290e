/*
 * Main-scene quest button for the military game. Refresh shows the button once the tutorial is
 * done, judged either by its wizards or by its fluent quests. The badge counts completed quests,
 * leaving out temporary battle quests. The title and the stored quest come from the first
 * completed quest, or from the recommended quest when none are completed, and a new transfer
 * context is built from that stored quest. A badge click opens the reward popup when completed
 * quests exist and otherwise starts the transfer.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Military.Forms.Quests;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
	public class MilitaryQuestButtonContext : QuestButtonContext
	{
		public readonly BoolProperty ShowQuestButton = new BoolProperty();
		public readonly VariableContext<QuestTransferBaseContext> QuestTransfer = new VariableContext<QuestTransferBaseContext>();
		private UserRef<QuestState> _state;

		private readonly WizardKindId[] _tutorial = new[]
		{
			WizardKindId.Tutorial_01_BuildDropZone,
			WizardKindId.Tutorial_02_BuildMunitionsFactory,
			WizardKindId.Tutorial_03_BuildWellhead,
			WizardKindId.Tutorial_04_BuildSupplyDepot,
			WizardKindId.Tutorial_06_DiscoverFirstTech,
			WizardKindId.Tutorial_07_BuildBarraks,
			WizardKindId.Tutorial_08_TrainCommando,
			WizardKindId.Tutorial_09_AttackEngagementZone,
			WizardKindId.Tutorial_09_EquipOperative,
		};

		/// <summary>
		/// Each id is checked against completed fluent quests after subtracting 200000.
		/// </summary>
		private readonly int[] _tutorialQuestsPrototypes = new[]
		{
		  200101,
		  200102,
		  200103,
		  200104,
		  200106,
		  200107,
		  200108,
		  200109,
		  200110,
		};

		protected override void Refresh(UserReadGuard user)
		{
			bool tutorialFinished = _tutorial.All(t => user.Quests.IsWizardCompleted(t));
			// For example, 200106 is looked up as 106 in CompletedFluentQuests.
			bool tutorialFluentFinished = _tutorialQuestsPrototypes.All(q => user.Quests.CompletedFluentQuests.Contains(q - 200000));

			var completedQuests = user
			  .Quests
			  .GetCompletedQuests()
			  .Where(q => !QuestsFilterHelper.CheckIsTemporaryBattleQuests(q))
			  .ToList();

			var completedCount = completedQuests.Count;

			// Finishing either tutorial track is enough to show the button.
			ShowQuestButton.Set(tutorialFinished || tutorialFluentFinished);
			IconIndex.Set((int)(QuestsHelper.GetQuestCounterType(completedCount)));
			Amount.Set(completedCount);
			// With nothing completed, the recommended quest drives the title; otherwise the first
			// completed quest does.
			SetStateAndTitle(user, completedCount == 0
			  ? user.Quests.GetRecommendedQuest()
			  : completedQuests.FirstOrDefault());
			// Built on each refresh from _state. If SetStateAndTitle returned early, _state still
			// holds the quest from an earlier refresh.
			QuestTransfer.SetValue(new MilitaryQuestTransferContext(user, _state));
		}

		private void SetStateAndTitle(UserReadGuard user, QuestState questState)
		{
			if (questState == null)
			{
				// A null quest leaves both _state and Title as they were.
				return;
			}

			_state = new UserRef<QuestState>(user, questState);
			if (questState.StateId == QuestStateId.Completed)
			{
				// A completed quest that matches the last inited prototype clears the recommended
				// building type.
				if (questState.PrototypeId == QuestsUtils.LastInitedQuestPrototype)
				{
					QuestsUtils.RecommendedQuestBuildingTypeId = null;
				}
				Title.Set(Localizer.Instance.Localize("forms-questsForm-questItem-claimReward"));
				return;
			}

			var quest = user.Quests[questState.QuestId];
			var requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
			Title.Set(QuestsHelper.GetQuestTitle(quest, questState, requiredSceneObject, false));
		}

		public override void OnBadgeClick()
		{
			// A positive amount means the last refresh stored the first completed quest in _state,
			// and that quest goes to the reward popup.
			if (Amount > 0)
			{
				AppViewModel.Popups.Open(PopupType.QuestRewardPopup,
					new MilitaryQuestRewardPopupContext.State { QuestState = _state });
				return;
			}

			QuestTransfer.Value.ClickTransfer();
		}
	}
}
