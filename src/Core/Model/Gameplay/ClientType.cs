/*
 * Client kinds 0 to 3; Unknown = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay
{
    public enum ClientType
    {
        Unknown = 0,
        Web = 1,
        Mobile,
        MobileChina
    }
}
