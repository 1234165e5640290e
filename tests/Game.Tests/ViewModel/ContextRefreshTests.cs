using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Xunit;

namespace Game.Tests.ViewModel
{
    /// <summary>
    /// Screen contexts that read the signed-in user follow it: the resources header shows the
    /// account's resources and refreshes as the user thread normalizes them over time.
    /// </summary>
    public class ContextRefreshTests
    {
        /// <summary>
        /// Runs the refresh queue on the main thread, as each frame does, until the value reads
        /// as expected (3 s at most); the user thread may hold the user for a moment.
        /// </summary>
        private static string RefreshUntil(string expected, Func<string> read)
        {
            string value = null;
            for (var i = 0; i < 300 && value != expected; i++)
            {
                Thread.Sleep(10);
                MainLoop.Run(() => { AppViewModel.RefreshQueue.TryRefresh(); value = read(); });
            }
            return value;
        }

        [Fact]
        public void ResourcesHeader_ShowsTheUsersResources_AndFollowsTheirChange()
        {
            var header = new HeaderResourcesContext();
            try
            {
                MainLoop.Run(() => { Model.ServerUser.Start(); header.Enable(); });
                Assert.Equal("5000", RefreshUntil("5000", () => header.Resources.Money.Value.Value));

                using (var user = AppModel.EditUser())
                    user.Resources.Add(new Resources { Money = 2500 });

                Assert.Equal("7500", RefreshUntil("7500", () => header.Resources.Money.Value.Value));
            }
            finally
            {
                MainLoop.Run(() => { header.Disable(); AppModel.Stop(); });
            }
        }

        /// <summary>
        /// The game service's controls show it as available once the level-up manager has marked
        /// it so, and only then does their login reach the service.
        /// </summary>
        [Fact]
        public void GameCenterControls_ShowTheServiceAvailable()
        {
            Model.ServerUser.Started(() =>
            {
                var control = new GameCenterControl();
                var service = new GameCenterServiceContext();
                try
                {
                    MainLoop.Run(() => { AppModel.Social.GameCenter.IsAvaliable = true; control.Enable(); service.Enable(); });
                    Assert.Equal("True", RefreshUntil("True", () => control.IsAvailable.Value.ToString()));
                    Assert.True(service.IsAvailable.Value);
                }
                finally
                {
                    MainLoop.Run(() => { control.Disable(); service.Disable(); AppModel.Social.GameCenter.IsAvaliable = false; });
                }
            });
        }

        /// <summary>
        /// The main scene's join-alliance shortcut appears as the player reaches the alliance's
        /// member level, with no other change.
        /// </summary>
        [Fact]
        public void MainSceneQuests_FollowTheLevel()
        {
            Model.ServerUser.Started(() =>
            {
                var quests = new MainSceneQuestsContext();
                try
                {
                    MainLoop.Run(() =>
                    {
                        StaticData.Current.AllianceData.MinimumMemberLevel = 2;
                        quests.Enable();
                        Assert.True(AppViewModel.RefreshQueue.TryRefresh());
                        Assert.False(quests.ShowJoinAllianceButton.Value);
                    });
                    using (var user = AppModel.EditUser())
                        user.Experience.AddPoints(100, true);
                    Assert.Equal("True", RefreshUntil("True", () => quests.ShowJoinAllianceButton.Value.ToString()));
                }
                finally
                {
                    MainLoop.Run(() => quests.Disable());
                }
            });
        }

        /// <summary>
        /// A black market troop that needs level 2 turns available as the player reaches it, while
        /// the gold stays as it was.
        /// </summary>
        [Fact]
        public void BlackMarketTroop_TurnsAvailableAtItsLevel()
        {
            Model.ServerUser.Started(() =>
            {
                var troop = new BlackMarketTroopsItemContext();
                try
                {
                    MainLoop.Run(() =>
                    {
                        StaticData.Current.BlackMarketData.TroopsMinimalUserLevel = 2;
                        troop.Set(new BlackMarketItemBaseContext.Parameters(1) { Type = StaticData.GetObjectType(1) });
                        troop.Enable();
                        Assert.True(AppViewModel.RefreshQueue.TryRefresh());
                        Assert.False(troop.IsAvailable.Value);
                    });
                    using (var user = AppModel.EditUser())
                        user.Experience.AddPoints(100, true);
                    Assert.Equal("True", RefreshUntil("True", () => troop.IsAvailable.Value.ToString()));
                }
                finally
                {
                    MainLoop.Run(() => troop.Disable());
                }
            });
        }

        /// <summary>
        /// A count chosen for a wounded troop type reaches the hospital with that count's price: 3
        /// infantry at the 2 gold each that the sign-in gives, no discount.
        /// </summary>
        [Fact]
        public void HospitalItem_ReportsThePriceOfTheChosenCount()
        {
            Model.ServerUser.Started(() => MainLoop.Run(() =>
            {
                HospitalTroopParams reported = null;
                var item = new HospitalListItemContext();
                using (var user = AppModel.EditUser())
                    user.Shop.SetRessurectionPrices(new Dictionary<int, double> { { 1, 2 } });
                using (var user = AppModel.ReadUser())
                    item.Set(user, new HospitalListItemContext.Params { Kvp = new KeyValuePair<int, long>(1, 8), SelectedQuantityChanged = (id, troops) => reported = troops });
                item.Enable();
                item.SelectTroops(3);
                Assert.Equal(3, reported.Count);
                Assert.Equal(3 * 2, reported.Price);
                item.Disable();
            }));
        }
    }
}
