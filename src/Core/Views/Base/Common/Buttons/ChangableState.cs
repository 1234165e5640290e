/*
 * Three button states: Normal (0, the default), Active and Disabled.
 */
namespace Assets.Core.Views.Base.Common.Buttons
{
    public enum ChangableState
    {
        Normal,
        Active,
        Disabled
    }
}
