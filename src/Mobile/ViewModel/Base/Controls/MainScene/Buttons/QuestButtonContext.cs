/*
 * Drives the main-scene quest button. A refresh counts completed quests, leaving out temporary
 * battle quests, and uses that count for the badge, the counter icon and the amount; the title
 * comes from the recommended quest. Clicking the button opens the quest list without restoring its
 * scroll position. Clicking the badge sends the recommended quest either to its info form or, when
 * it has a raid location with both a story and a step, to the side mission form.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
  using System.Linq;

  using Assets.Core.Model.Gameplay;
  using Assets.Core.Model.Gameplay.Quests.Completions;
  using Assets.Core.ViewModel;
  using Assets.Mobile.ViewModel.Base.Forms.Quests;
  using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

  public class QuestButtonContext : MainUiButtonContext
  {
    protected override void Subscribe(UserReadGuard user)
    {
      base.Subscribe(user);

      // These two quest events are subscribed on top of whatever the base Subscribe registers.
      Subscriber.Enable(user.Quests.DailyQuestsChanged);
      Subscriber.Enable(user.Quests.StatesChanged);
    }

    protected override void Refresh(UserReadGuard user)
    {
      Set(user);

      // Temporary battle quests are not counted
      var completedQuestsCount = user.Quests.GetCompletedQuests().Count(q => !QuestsFilterHelper.CheckIsTemporaryBattleQuests(q));
      var iconType = QuestsHelper.GetQuestCounterType(completedQuestsCount);

      // With zero completed quests the icon is hidden, but Amount and IconIndex are still set from
      // the count of 0.
      CompletedIconVisibility.Set(completedQuestsCount > 0);
      Amount.Set(completedQuestsCount);
      IconIndex.Set((int)iconType);

      Title.Set(GetRecommendedQuestTitle(user));
    }

    /// <summary>
    /// Returns an empty title when there is no recommended quest. Otherwise the title is built from
    /// the quest looked up by the state's QuestId, the state itself, and the required scene
    /// object's type, or null when there is none.
    /// </summary>
    protected static string GetRecommendedQuestTitle(UserReadGuard user)
    {
      var recommendedQuestState = user.Quests.GetRecommendedQuest();
      if (recommendedQuestState == null)
      {
        return string.Empty;
      }

      var requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, recommendedQuestState);
      var recommendedQuest = user.Quests[recommendedQuestState.QuestId];

      return QuestsHelper.GetQuestTitle(recommendedQuest, recommendedQuestState, requiredSceneObject != null ? requiredSceneObject.Type : null, false);
    }

    public override void OnClick()
    {
      AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State() { RememberScrollPosition = false });
    }

    public virtual void OnBadgeClick()
    {
      // Declared outside the using block so the side mission form can be opened after the read
      // guard has been disposed.
      QuestCompletionRaidLocation raidLocation;

      using (var user = Core.Model.AppModel.ReadUserOrUseCurrent())
      {
        var recommendedQuestState = user.Quests.GetRecommendedQuest();
        if (recommendedQuestState == null)
        {
          return;
        }

        // A failed recommended quest makes the badge click do nothing.
        if (user.Quests.IsFailed(recommendedQuestState))
        {
          return;
        }

        // Raid location quests open the side mission form
        raidLocation = user.Quests.GetCompletionByRaidLocation(recommendedQuestState);
        // If the location is missing, or either its story or its step is missing, the quest info
        // form opens instead.
        if (raidLocation == null || !raidLocation.StoryId.HasValue || !raidLocation.StepId.HasValue)
        {
          var questStateRef = Core.Model.Gameplay.UserRef.Make(user, recommendedQuestState);
          AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(questStateRef));
          return;
        }
      }

      AppViewModel.Forms.Open(FormType.SideMissionForm, new Forms.SideMissions.SideMissionContext.State() { StoryId = raidLocation.StoryId.Value, StepId = raidLocation.StepId.Value });
    }
  }
}
