/*
 * Serialized record of a building click; the scene object is marked JsonSkip, so it exists only on
 * the client.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
	public class ClickedBuildingInfo
	{
		[Json("c")] 
		public long? ClickId;

		[Json( "i" )] 
		public long BuildingId;
		
		[Json( "r" )] 
		public Resources CollectedResources;
		
		[JsonSkip]
		public SceneObject Building;
	}
}
