using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Normalization;
using Xunit;

namespace Game.Tests.Model
{
    /// <summary>
    /// The user thread's job each tick: Normalizer.Normalize carries the user from its last
    /// normalization time to the server's now, adding what the buildings produce, capped by storage.
    /// The server's user has a uranium mine at 100 an hour and 10000 uranium of storage
    /// (headquarters and warehouse).
    /// </summary>
    public class NormalizationTests
    {
        [Theory]
        [InlineData(1000, 2, 1200)]   // two hours of the mine
        [InlineData(9950, 2, 10000)]  // the storage is full after half an hour
        [InlineData(1000, -1, 1000)]  // normalized ahead of the server: time does not go back
        public void Normalize_AddsProductionSinceTheLastTime_CappedByStorage(double uranium, double hoursAgo, double expected)
        {
            ServerUser.Started(() =>
            {
                using (var user = AppModel.EditUser())
                {
                    user.Resources.Raw.Uranium = uranium;
                    var since = AppModel.ServerTime.UtcNow.AddHours(-hoursAgo);
                    user.Normalization.Time = since;

                    var time = Normalizer.Normalize(user);

                    Assert.Equal(expected, user.Resources.Raw.Uranium, 0);
                    Assert.True(time >= since);
                }
            });
        }
    }
}
