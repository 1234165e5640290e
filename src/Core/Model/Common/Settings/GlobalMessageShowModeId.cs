/*
 * Display modes 0 to 2; ByMessage = 0 is the default value.
 */
namespace Assets.Core.Model.Common.Settings
{
    public enum GlobalMessageShowModeId
    {
        ByMessage = 0,
        OnceADay,
        AbTest
    }
}
