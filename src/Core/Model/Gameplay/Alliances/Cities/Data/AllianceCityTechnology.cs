/*
 * Wraps one alliance-city technology as its serialized type id and construction state, and derives
 * level values from the static technology definition. Type and Buyable are looked up on first read
 * and cached. Both return null while the alliance-cities feature flag is off, even after they have
 * been cached. In that case NextLevel reports -1 and RequiredObjects reports null.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityTechnology
    {
        [JsonAttribute("i")]
        public int TypeId;
        [JsonAttribute("c")]
        public ConstructionObjInfo ConstructionObjInfo;

        private AllianceCityTechnologyType _type;
        private AllianceObjBuyable _buyable;

        public AllianceCityTechnology(int typeId)
        {
            this.TypeId = typeId;
            this.ConstructionObjInfo = new ConstructionObjInfo();
        }

        public AllianceCityTechnologyType Type
        {
            get
            {
                if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                    return null;
                return _type ?? (_type = StaticData.Current.AllianceCityData.GetTechnologyType(this.TypeId));
            }
        }

        public AllianceObjBuyable Buyable
        {
            get
            {
                if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                    return null;
                return _buyable ?? (_buyable = ConstructionWrapperReadOnly.GetBuyable(this));
            }
        }

        public int Level
        {
            // Level falls back to 0 when no construction info is present.
            get { return ConstructionObjInfo != null ? ConstructionObjInfo.Level : 0; }
        }

        public int NextLevel
        {
            get
            {
                int nextLevel = Level + 1;
                // With 5 level infos, Level 4 gives 5 and Level 5 gives 6 > 5, so the result is -1
                // and there is no next level.
                if (Type == null || Type.LevelInfos == null || nextLevel > Type.LevelInfos.Count)
                    return -1;
                return nextLevel;
            }
        }

        public List<RequiredCityTechnology> RequiredObjects
        {
            get
            {
                // LevelInfos is indexed by the current level, so entry [Level] holds the
                // requirements for the next level; at Level 0 it reads LevelInfos[0]. When Level
                // equals the count the technology is fully upgraded and the result is null.
                if (Type == null || Type.LevelInfos == null || Type.LevelInfos.Count == this.Level)
                    return null;
                return Type.LevelInfos[this.Level].RequiredCityTechnologies;
            }
        }

        public bool InProgress
        {
            get { return ConstructionObjInfo != null && ConstructionObjInfo.IsInProgress; }
        }
    }
}
