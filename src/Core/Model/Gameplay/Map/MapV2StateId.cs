/*
 * States 0 to 3, like MapStateId's, with Removing in place of InactiveLocked at 2.
 */
namespace Assets.Core.Model.Gameplay.Map
{
    public enum MapV2StateId
    {
        Active = 0,
        ActiveMoving = 1,
        Removing = 2,
        Inactive = 3
    }
}
