/*
 * Link target kinds 1 to 3; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public enum DeepLinkTarget
    {
        Form = 1,
        Battle = 2,
        Profile = 3
    }
}
