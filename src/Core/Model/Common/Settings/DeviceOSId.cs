/*
 * Device platforms with explicit values 1 to 3; None = 0 is the default.
 */
namespace Assets.Core.Model.Common.Settings
{
    public enum DeviceOSId
    {
        None = 0,
        iOs = 1,
        Android = 2,
        WSA = 3,
    }
}
