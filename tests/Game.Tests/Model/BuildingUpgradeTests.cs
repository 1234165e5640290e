using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Normalization;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// A building's upgrade finishes at its finish time while the user is normalized: the level
    /// rises then, and the time after it runs at the new level's rates.
    /// </summary>
    public class BuildingUpgradeTests
    {
        [Fact]
        public void MineUpgrade_FinishesAtItsTime_AndTheRestOfTheSpanProducesAtTheNewLevel()
        {
            ServerUser.Started(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    var from = user.Normalization.Time;
                    var mine = user.Sector.GetBuilding(2); // uranium mine: 100 an hour, 200 at level 2
                    mine.ConstructionInfo.ConstructionStartTime = from.AddMinutes(-5);
                    mine.ConstructionInfo.ConstructionFinishTime = from.AddHours(1);

                    Normalizer.Normalize(user, from.AddHours(2));

                    Assert.Equal(2, mine.Level);
                    Assert.Null(mine.ConstructionInfo.ConstructionFinishTime);
                    Assert.Equal(1000 + 100 + 200, user.Resources.Raw.Uranium, 3);
                }
            });
        }
    }
}
