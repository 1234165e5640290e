/*
 * Two values, Male at 0 and Female at 1; because 0 is the default, an unset field reads as Male.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public enum Gender
    {
        Male,
        Female,
    }
}
