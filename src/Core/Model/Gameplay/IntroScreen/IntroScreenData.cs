using Json;

namespace Assets.Core.Model.Gameplay.IntroScreen
{
    /// <summary>
    /// What the welcome screen shows a new player: how many play the game and the gift for
    /// starting.
    /// </summary>
    public class IntroScreenData
    {
        [Json("u")]
        public long UsersCount;

        [Json("t")]
        public int GiftType;

        [Json("c")]
        public string GiftCount;
    }
}
