/*
 * Declares an empty unit state class with no fields to serialize.
 */
namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStateInSector
    {
    }
}
