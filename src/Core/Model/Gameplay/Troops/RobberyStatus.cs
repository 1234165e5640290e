/*
 * Robbery outcomes; Success is the only member and, at 0, also the default value.
 */
namespace Assets.Core.Model.Gameplay.Troops
{
    public enum RobberyStatus
    {
        Success = 0,
    }
}
