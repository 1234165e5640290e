/*
 * Read-only lookup of map objects by MapId; covariant, so a repository of a derived type can serve
 * as one of a base type.
 */
namespace Assets.Core.Model.Gameplay.Misc{
	public interface IMapObjectRepository<out TNote> where TNote : IMapObject{
		TNote this[MapId mapId] { get; }
	}
}
