/*
 * Local setting states 0 to 3. The numbering differs from SettingState, where Disabled is 1 and
 * Enabled is 2.
 */
namespace Assets.Core.Model.Gameplay.Users
{
    public enum LocalSettingState
    {
        Disabled = 0,
        Enabled = 1,
        TurnOff = 2,
        TurnOn = 3,
    }
}
