/*
 * Two origins, 0 and 1; LoginScreen = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Logging
{
    public enum FromId
    {
        LoginScreen = 0,
        MidSessionScreen = 1,
    }
}
