/*
 * Cursor shapes with implicit values: Normal 0, Pointer 1 and NotAllowed 2.
 */
namespace Assets.Core.Views.UnityUI.Common.Misc
{
    public enum CursorType
    {
        Normal,
        Pointer,
        NotAllowed
    }
}
