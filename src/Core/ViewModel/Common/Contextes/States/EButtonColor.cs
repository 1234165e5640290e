/*
 * Button colours Red, Green and Blue; IDialogManager uses Red as the default for its first button.
 */
namespace Assets.Core.ViewModel.Common.Contextes.States
{
    public enum EButtonColor
    {
        Red,
        Green,
        Blue
    }
}
