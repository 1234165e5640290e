/*
 * Platforms 0 to 3 by position; Unknown = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay
{
    public enum PlatformId
    {
        Unknown = 0,
        Web,
        iOS,
        Android,
    }
}
