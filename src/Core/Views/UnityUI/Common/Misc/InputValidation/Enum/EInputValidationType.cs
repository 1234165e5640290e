/*
 * Input validation kinds; WithoutEmoji is the only member, with value 0.
 */
namespace Assets.Core.Views.UnityUI.Common.Misc.InputValidation.Enum
{
    public enum EInputValidationType
    {
        WithoutEmoji
    }
}
