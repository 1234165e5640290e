/*
 * Four side directions numbered 1 to 4, with None at 0 as the default value of the type.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum Direction
    {
        None = 0,
        Top = 1,
        Left = 2,
        Right = 3,
        Bottom = 4,
    }
}
