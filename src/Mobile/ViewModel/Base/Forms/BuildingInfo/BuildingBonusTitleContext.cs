/*
 * Heading for one building bonus type, built from a Parameters value that pairs the type with its
 * bonuses. Set derives mutually consistent type flags, the numeric type id and a display title,
 * then fills the child list of single-bonus contexts.
 */
using Assets.Core.Model.Gameplay.BuildingBonuses;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo {

	public class BuildingBonusTitleContext : SimpleContext, ISettableContext<BuildingBonusTitleContext.Parameters> {

		public readonly BoolProperty IsResourceType = new BoolProperty();
		public readonly BoolProperty IsResourceStorageType = new BoolProperty();
		public readonly BoolProperty IsVariaType = new BoolProperty();
		public readonly BoolProperty IsLongBonusType = new BoolProperty();
		public readonly IntProperty BonusTypeId = new IntProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly ContextList<SingleBuildingBonusContext> Bonuses = new ContextList<SingleBuildingBonusContext>();

		public void Set(Parameters data) {
			// The two checks feed three exclusive flags. For example, a resources type gives
			// IsResourceType true and IsVariaType false. IsVariaType is true only when neither
			// check matches.
			var isR = SingleBuildingBonus.CheckIsResourcesType(data.BonusType);
			var isRStorage = SingleBuildingBonus.CheckIsResourcesStorageType(data.BonusType);
			IsResourceType.Set(isR);
			IsResourceStorageType.Set(isRStorage);
			IsVariaType.Set(!isR && !isRStorage);
			// The long-name check takes the type as its integer value, the same number stored in
			// BonusTypeId.
			IsLongBonusType.Set(SingleBuildingBonus.CheckIsBonusesWithLongName((int)data.BonusType));
			BonusTypeId.Set((int)data.BonusType);

			Title.Set(BuildingInfoHelper.GetBuildingBonusName(data.BonusType));
			Bonuses.Set(data.Bonuses);
		}

		/// <summary>
		/// Input for Set: the bonus type, and the list of bonuses bound to Bonuses.
		/// </summary>
		public struct Parameters {
			public SingleBuildingBonus.BuildingBonusType BonusType;
			public List<SingleBuildingBonus> Bonuses;
		}
	}
}
