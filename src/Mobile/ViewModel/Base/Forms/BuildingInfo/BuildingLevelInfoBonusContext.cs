/*
 * Builds the view state for one bonus type across a building's levels: its localized name, numeric
 * type id, whether any level carries an extra bonus, and whether it is a resource bonus tied to
 * storage. Set does all the work. The private search walks the nested per-level bonus lists to
 * find the first resource-type bonus, and that bonus's resources supply the resource type id.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    using System.Collections.Generic;
    using System.Linq;
    using Core.Model.Common.Collections;
    using Core.Model.Gameplay.BuildingBonuses;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes;
    using Helpers;

    public class BuildingLevelInfoBonusContext : SimpleContext, ISettableContext<BuildingLevelInfoBonusContext.Parameters>
    {
        public readonly StringProperty BonusName             = new StringProperty();
        public readonly IntProperty    BonusTypeId           = new IntProperty();
        public readonly IntProperty    ResourceTypeId        = new IntProperty();
        public readonly BoolProperty   HasExtraBonus         = new BoolProperty();
        public readonly BoolProperty   IsResourceWithStorage = new BoolProperty();

        public void Set(Parameters data)
        {
            this.BonusName.Set(BuildingInfoHelper.GetBuildingBonusName(data.BonusType));
            this.BonusTypeId.Set((int)data.BonusType);
            // The null-or-empty guard makes a missing list report false instead of reaching Any.
            this.HasExtraBonus.Set(
                !data.Bonuses.IsNullOrEmpty() &&
                data.Bonuses.Any(b => b.HasExtraBonus));
            var resourceLocalStorageBonus = GetResourceLocalStorageBonus(data.Bonuses);
            var hasResourceLocalStorageBonus = resourceLocalStorageBonus != null;
            // Both conditions must hold: a storage-limit or production bonus exists somewhere in
            // the lists, and this context's own BonusType is one of those two. For example, if a
            // ResourceProduction bonus is found but BonusType is some other type, the result is
            // false.
            this.IsResourceWithStorage.Set(hasResourceLocalStorageBonus && CheckIsResType(data.BonusType));
            // ResourceTypeId is written only when a matching bonus was found; otherwise it keeps
            // whatever value an earlier Set left.
            if (hasResourceLocalStorageBonus)
            {
                this.ResourceTypeId.Set((int)resourceLocalStorageBonus.Resources.GetResourceTypeId());
            }
        }

        /// <summary>
        /// Scans the levels in order, then the bonuses within each level, skipping empty entries.
        /// Returns the first bonus whose type is storage limit or production, or null when the list
        /// is null or nothing matches.
        /// </summary>
        private static SingleBuildingBonus GetResourceLocalStorageBonus(List<BuildingBonuses> bonusesList)
        {
            if (bonusesList == null)
            {
                return null;
            }
            for (var bonusIndex = 0; bonusIndex < bonusesList.Count; bonusIndex++)
            {
                var bonuses = bonusesList[bonusIndex];
                if (bonuses.IsEmpty)
                {
                    continue;
                }
                for (var i = 0; i < bonuses.BonusesList.Count; i++)  
                {
                    var bonus = bonuses.BonusesList[i];
                    if (bonus.IsEmpty)
                    {
                        continue;
                    }
                    if (CheckIsResType(bonus.BonusType))
                    {
                        return bonus;
                    }
                }
            }
            return null;
        }

        private static bool CheckIsResType(SingleBuildingBonus.BuildingBonusType bonusType)
        {
            return bonusType == SingleBuildingBonus.BuildingBonusType.ResourceLocalStorageLimit ||
                   bonusType == SingleBuildingBonus.BuildingBonusType.ResourceProduction;
        }

        public struct Parameters
        {
            public List<BuildingBonuses>              Bonuses;
            public SingleBuildingBonus.BuildingBonusType BonusType;
        }
    }
}
