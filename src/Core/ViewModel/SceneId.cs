/*
 * Scene ids 0 to 4; Loading at 0 is the default value.
 */
namespace Assets.Core.ViewModel
{
    public enum SceneId
    {
        Loading = 0,
        IntroLoading = 1,
        Main = 2,
        BattleGround = 3,
        MainSync = 4,
    }
}
