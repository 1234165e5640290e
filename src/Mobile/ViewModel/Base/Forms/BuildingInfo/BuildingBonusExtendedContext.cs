/*
 * Building bonus view that extends the base bonus context. It splits out the resource, resource
 * storage and screw storage bonuses into their own slots and exposes whether the building is
 * built.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay.BuildingBonuses;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo {

	public class BuildingBonusExtendedContext : BuildingBonusContext {

		public readonly SingleBuildingBonusContext ResourcesBonus = new SingleBuildingBonusContext();
		public readonly SingleBuildingBonusContext ResourcesStorageBonus = new SingleBuildingBonusContext();
		public readonly SingleBuildingBonusContext ScrewStorageBonus = new SingleBuildingBonusContext();
		public readonly BoolProperty IsBuilt = new BoolProperty();

		public override void Set(BuildingBonuses bonuses) {
			base.Set(bonuses);
			// Each slot takes the first bonus of its kind. If none matches, FirstOrDefault hands
			// null to that slot's Set.
			ResourcesBonus.Set(bonuses.BonusesList.FirstOrDefault(b => b.IsResourcesType));
			ResourcesStorageBonus.Set(bonuses.BonusesList.FirstOrDefault(b => b.IsResourcesStorageType));
			ScrewStorageBonus.Set(bonuses.BonusesList.FirstOrDefault(b => b.IsScrewsStorageType));
			IsBuilt.Set(bonuses.IsBuilt);
		}

	}
}
