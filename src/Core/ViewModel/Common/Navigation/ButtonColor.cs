/*
 * Lists three button colours: Red = 0, Green = 1 and Blue = 2.
 */
namespace Assets.Core.ViewModel.Common.Navigation
{
    public enum ButtonColor
    {
        Red, Green, Blue,
    }
}
