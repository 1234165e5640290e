/*
 * None = -1, so the default 0 is Jade; Ruby and Opal follow at 1 and 2.
 */
namespace Assets.Core.Model.Gameplay.Dragon
{
    public enum DragonResourceTypeId
    {
        None = -1,
        Jade = 0,
        Ruby = 1,
        Opal = 2,		
    }
}
