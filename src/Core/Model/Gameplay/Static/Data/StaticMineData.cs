/*
 * Holds mine types from JSON and finds one by type id.
 */
using System.Linq;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticMineData
    {
        [Json.Json("t")]
        public MineType[] MineTypes;

        public StaticMineData()
        {

        }

        public MineType GetMineType(int typeId)
        {
            // First throws InvalidOperationException when no mine type has the id.
            return MineTypes.First(m => m.TypeId == typeId);
        }
    }
}
