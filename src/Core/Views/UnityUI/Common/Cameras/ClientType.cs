/*
 * Two client kinds: Sector (0, the default) and Map.
 */
namespace Assets.Core.Views.UnityUI.Common.Cameras
{
    public enum ClientType
    {
        Sector,
        Map
    }
}
