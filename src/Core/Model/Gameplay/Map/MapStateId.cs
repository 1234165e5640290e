/*
 * Map states 0 to 3; Active = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Map
{
    public enum MapStateId : int
	{
		Active = 0,
		ActiveMoving = 1,
		InactiveLocked = 2,
		InactiveFree = 3
	}
}
