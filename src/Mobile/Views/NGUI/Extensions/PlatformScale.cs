/*
 * Lists three platform scale choices: Auto, Sd and Hd, numbered 0 to 2.
 */
namespace Assets.Mobile.Views.NGUI.Extensions
{
    public enum PlatformScale
    {
        Auto,
        Sd,
        Hd
    }
}
