/*
 * Requirement kinds 1 to 3; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum RequiredType
    {
		SceneObject						= 1,
		Achievement						= 2,
		BlackMarketPackItem				= 3,
    }
}
