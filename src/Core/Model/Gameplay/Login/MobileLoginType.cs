/*
 * Login kinds 0 to 2; None = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public enum MobileLoginType
    {
        None = 0,
        Guest,
        Facebook
    }
}
