/*
 * Declares an empty unit state class that holds no data.
 */
namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStateCancelationFailed
    {
    }
}
