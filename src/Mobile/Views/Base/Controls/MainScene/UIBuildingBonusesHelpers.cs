using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    /// <summary>
    /// Scene singleton holding inspector-configured tables that map bonus type ids to localization
    /// keys and bonus categories.
    /// </summary>
    public class UIBuildingBonusesHelpers : SingletonBehavior<UIBuildingBonusesHelpers>
    {
        public BuildingExtraBonuses[] ExtraBonuses;
        public BonusTypes ExtraBonusTypes;
        public BonusTypes ResourcesBonusTypes;

        public BonusTypes BonusesWithLongName;
        public BonusTypes BonusesWithResourceStorage;

        [SerializeField] 
        public BonusString[] BonusNames;

        public BonusString[] ProductionBonusNames;
        public BonusString[] BonusValueFormats;
        public BonusString[] BonusPostValueKeys;
        public BonusString[] ExtraBonusText;

        [System.Serializable]
        public class BonusTypes
        {
            public List<int> List;

            /// <summary>
            /// False when the list is null or empty, so an unconfigured category matches no type.
            /// </summary>
            public bool CheckBonusType(int type)
            {
                return !List.IsNullOrEmpty() && List.Contains(type);
            }
        }

        [System.Serializable]
        public class BuildingExtraBonuses
        {
            public int BuildingTypeId;
            public BonusTypes Bonuses;

            /// <summary>
            /// Matches only when both the building id and the bonus id match; a null bonus set
            /// never matches.
            /// </summary>
            public bool CheckBonusType(int buildingTypeId, int bonusTypeId)
            {
                return buildingTypeId == BuildingTypeId && Bonuses != null && Bonuses.CheckBonusType(bonusTypeId);
            }
        }

        public bool CheckIsResourcesBonusType(int type)
        {
            return CheckBonusType(ResourcesBonusTypes, type);
        }

        public bool CheckIsBonusesWithLongName(int type)
        {
            return CheckBonusType(BonusesWithLongName, type);
        }

        public bool CheckIsBonusWithResourceStorage(int type)
        {
            return CheckBonusType(BonusesWithResourceStorage, type);
        }

        private static bool CheckBonusType(BonusTypes bonusTypes, int type)
        {
            return bonusTypes != null && bonusTypes.CheckBonusType(type);
        }

        public string GetExtraBonusText(int type)
        {
            return GetText(ExtraBonusText, type);
        }

        public string GetBonusPostValueKey(int type)
        {
            return GetText(BonusPostValueKeys, type);
        }

        public string GetBonusValueFormat(int type)
        {
            return GetText(BonusValueFormats, type);
        }

        public string GetProductionBonusName(int sotId)
        {
            return GetText(ProductionBonusNames, sotId);
        }

        public string GetBonusName(int type)
        {
            return GetText(BonusNames, type);
        }
        
        /// <summary>
        /// Returns the key of the first entry with a matching id. A missing table gives an empty
        /// string, but a table without a matching id gives null, so callers must handle both.
        /// </summary>
        private static string GetText(BonusString[] bonusStrings, int type)
        {
            return bonusStrings != null
                ? bonusStrings.Where(b => b.Id == type).Select(b => b.LocalizationKey).FirstOrDefault()
                : string.Empty;
        }

        /// <summary>
        /// The first entry for the building decides the answer, even if it returns false; the
        /// global ExtraBonusTypes list is used only when no entry names this building.
        /// </summary>
        public bool CheckIsExtraBonusType(int bonusTypeId, int buildingTypeId)
        {
            if (!ExtraBonuses.IsNullOrEmpty())
            {
                for (var i = 0; i < ExtraBonuses.Length; i++)
                {
                    var bonuses = ExtraBonuses[i];

                    if (buildingTypeId == bonuses.BuildingTypeId)
                    {
                        return bonuses.Bonuses != null && bonuses.Bonuses.CheckBonusType(bonusTypeId);
                    }
                }
            }

            return CheckBonusType(ExtraBonusTypes, bonusTypeId);
        }

        [System.Serializable]
        public class BonusString
        {
            public int Id;
            public string LocalizationKey;
        }
    }
}
