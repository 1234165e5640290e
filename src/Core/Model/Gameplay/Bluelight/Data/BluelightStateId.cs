/*
 * Two states, 1 and 2; the default 0 matches neither.
 */
namespace Assets.Core.Model.Gameplay.Bluelight.Data
{
    public enum BluelightStateId
    {
        Active = 1,
        Closed = 2,
    }
}
