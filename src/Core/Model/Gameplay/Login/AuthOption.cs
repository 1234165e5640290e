/*
 * Login options 0 to 4; the member Default = 0 is also the enum's default value.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public enum AuthOption
    {
        Default             = 0,
        ClearLogin          = 1,
        InteractionRequired = 2,
        ForceLogin          = 3,
        Support             = 4
    }
}
