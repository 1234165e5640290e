/*
 * Setting states with Undefined at 0, so an unset value is neither Disabled nor Enabled.
 */
namespace Assets.Core.Model.Gameplay.Users
{
    public enum SettingState
    {
        Undefined = 0,
        Disabled = 1,
        Enabled = 2,
    }
}
