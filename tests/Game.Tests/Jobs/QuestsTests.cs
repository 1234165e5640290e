using System.Linq;
using System.Text.Json.Nodes;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.AutoRefresh;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer.Managers;
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Military.Controls.MainScene;
using Assets.Mobile.Views.Military.Forms;
using Assets.Mobile.Views.Military.Popups;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The quests' jobs as the Military program runs them from the main scene's quest button,
    /// against the game server stand-in (stubs/GameServer/Areas/Quests.cs).
    /// </summary>
    public class QuestsTests
    {
        /// <summary>
        /// The quest list, its details (a skippable quest skipped) and the reward of a completed
        /// quest claimed from the button's badge, then the skipped one's from the list.
        /// </summary>
        [Fact]
        public void QuestListDetailsAndReward() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var button = LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context;
            session.Frames(2);
            Assert.Equal(1, button.Amount.Value);

            button.OnClick();
            session.Frames(3);
            var quests = LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened).Context;
            Assert.Equal(1001, quests.RecommendedQuest.Value.QuestPrototypeId.Value);
            Assert.Equal(new[] { 1002, 1003, 215000 }, quests.QuestsCollection.List.Select(q => q.QuestPrototypeId.Value));

            quests.QuestsCollection.List.First(q => q.QuestPrototypeId.Value == 1003).OnOpenQuestInfo();
            session.Frames(3);
            var info = LoggedIn.Opened<MilitaryQuestInfoForm>(f => f.IsOpened).Context;
            Assert.True(info.ShowHideButton.Value);
            info.OnHideButtonClick();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "TryCompleteQuest"));
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(3).StateId == QuestStateId.Completed; });

            button.OnBadgeClick();
            session.Frames(3);
            var reward = LoggedIn.Opened<MilitaryQuestRewardPopup>(p => p.IsOpened).Context;
            Assert.Equal(3, reward.QuestReward.Count);
            reward.OnGetRewardClick();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(2) == null; });

            // The skipped quest's reward, claimed from its row, stays claimed after a full refresh.
            quests.QuestsCollection.List.Single(q => q.QuestPrototypeId.Value == 1003).OnClaimReward();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "CloseQuests"));
            UserRequestResponseManager.RequestFullRefresh();
            new AutoRefreshCmd().Execute();
            session.Until(() => session.Server.Requests.Last().Method == "AutoRefresh");
            session.Frames(3);
            using (var user = AppModel.ReadUser())
                Assert.Null(user.Quests.GetStateByQuestId(3));
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The quest list shows the recommended building quest's progress and leaves its count
        /// of buildings built as the server sent it.
        /// </summary>
        [Fact]
        public void QuestListLeavesABuildingQuestsCountAlone() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var button = LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context;
            session.Frames(2);
            button.OnClick();
            session.Frames(3);
            var quests = LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened).Context;
            Assert.Equal(1001, quests.RecommendedQuest.Value.QuestPrototypeId.Value);
            session.Frames(5);
            using (var user = AppModel.ReadUser())
                Assert.Equal(0, user.Quests.GetStateByQuestId(1).Completions[0].ByBuilding.CountBuilt);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The daily quests, opened from the main scene's sector quests, list the user's two and
        /// start one, whose boost form shows its price.
        /// </summary>
        [Fact]
        public void DailyQuestsStart() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var sector = new GameObject("SectorQuests", typeof(SectorQuestsView)).GetComponent<SectorQuestsView>().Context;
            sector.Daily.Click();
            session.Frames(3);
            var daily = LoggedIn.Opened<DailyQuestsForm>(f => f.IsOpened).Context;
            Assert.Equal(2, daily.Items.Count);

            daily.Items.List[0].OnStartQuest();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(4).StateId == QuestStateId.InProgress; });

            session.Frames(3);
            daily.Items.List[0].OnBoostQuestProgress();
            session.Frames(3);
            Assert.Equal("20", LoggedIn.Opened<BoostForm>(f => f.IsOpened).Context.BoostCost.Value); // in gold, for its hour
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A story quest of the quest list opens its side mission, which starts the quest as it
        /// shows the step; completing it closes the quest.
        /// </summary>
        [Fact]
        public void SideMissionFromTheQuestList() => Isolated.Run(() => LoggedIn.Run(WithStoryQuest, session =>
        {
            var button = LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context;
            session.Frames(2);
            button.OnClick();
            session.Frames(3);
            var quests = LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened).Context;
            quests.QuestsCollection.List.Concat(new[] { quests.RecommendedQuest.Value }).First(q => q.QuestPrototypeId.Value == 100001).OnOpenQuestInfo();
            session.Until(() => LoggedIn.Opened<SideMissionForm>(f => f.IsOpened) != null);
            var mission = LoggedIn.Opened<SideMissionForm>(f => f.IsOpened).Context;
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(30).StateId == QuestStateId.InProgress; });
            Assert.Equal("Border crossing", mission.StepTitle.Value);

            mission.OnComplete();
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(30) == null; });
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// A completed quest's reward, claimed from its row and refused by the server, is taken
        /// back with the troops it gave.
        /// </summary>
        [Fact]
        public void RefusedRewardTakesItsTroopsBack() => Isolated.Run(() => LoggedIn.Run(WithTroopsReward, session =>
        {
            var button = LoggedIn.Opened<MilitaryQuestButtonView>(v => true).Context;
            session.Frames(2);
            button.OnClick();
            session.Frames(3);
            var quests = LoggedIn.Opened<MilitaryQuestsForm>(f => f.IsOpened).Context;
            session.Server.Rewrite = (method, reply) => method == "CloseQuests" ? GameServer.Reply.Fault("Refused") : reply;
            quests.QuestsCollection.List.Single(q => q.QuestPrototypeId.Value == 1002).OnClaimReward();
            session.Until(() => session.Server.Requests.Any(r => r.Method == "CloseQuests"));
            session.Until(() => { using (var user = AppModel.ReadUser()) return user.Quests.GetStateByQuestId(2) != null; });
            using (var user = AppModel.ReadUser())
                Assert.Equal(20, user.Troops.Get().CountByType[1]);
        }));

        /// <summary>
        /// The story raids are on and the user has the story's first step open.
        /// </summary>
        private static void WithStoryQuest(Network.StandInServer server)
        {
            server.State.GameData["qd"]["q"].AsArray().Add(JsonNode.Parse(
                "{\"l\": 30, \"i\": 100001, \"s\": 0, \"a\": \"2026-01-01T00:00:00.000Z\", \"c\": [{\"s\": 0, \"o\": {\"y\": 1, \"p\": 1, \"l\": 1, \"s\": 2}}]}"));
            ShopTests.SignInWith(server, signIn => signIn["z"].AsArray().Add("story_raid_locations_enabled"));
        }

        /// <summary>
        /// The completed quest's reward also gives 3 troops of type 1 (the user has 20).
        /// </summary>
        private static void WithTroopsReward(Network.StandInServer server)
        {
            ShopTests.SignInWith(server, signIn => signIn["q"].AsArray().Single(q => (int)q["l"] == 2)["b"]["t"] = JsonNode.Parse("{\"t\": {\"1\": 3}}"));
        }
    }
}
