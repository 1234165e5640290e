using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Managers;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The world map and its locations: the map opened as the main scene opens it after the
    /// login, its menus and forms as the map's items open them, against the game server stand-in.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void TheMapShowsTheSectorsAroundTheUser() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var scene = AppViewModel<MainSceneManager>.Impl;
            scene.OpenMap();
            var map = scene.Context.GlobalMap;
            // The map view's scroll controller gives the rect it shows.
            map.SetRect(new MapRectStruct(map.CurrentPosition.Value, 20));
            session.Until(() => map.Sectors.Count == 3);
            Assert.Contains(session.Server.Requests, r => r.Method == "GetMap");
            Assert.Empty(session.Errors);
        }));
    }
}
