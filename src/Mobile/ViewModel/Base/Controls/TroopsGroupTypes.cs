/*
 * Group kinds with explicit even values from 0 to 8 and no [Flags] attribute. Aerospace (6) equals
 * Artillery | Armoured bitwise, so compare these values by equality.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum TroopsGroupTypes
    {
        Infantry = 0x0,
        Artillery = 0x00000002,
        Armoured = 0x00000004,
        Aerospace = 0x00000006,
        Robots = 0x00000008
    }
}
