/*
 * Extends a unit shop entry with a tech level, requirement and purchase sub-contexts, and attack,
 * defense and recon power totals. Refresh fills the sub-contexts after the base refresh has run.
 * RefreshUnitKindInfo fills the power totals and sets to zero whichever totals do not apply to the
 * unit's kind.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{

	public class UnitShopItemExtendedContext : UnitShopItemContext
	{
		public UnitShopItemExtendedContext() { }

		public readonly IntProperty TechLevel = new IntProperty();
		public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();
		public readonly UnitInfoDefaultContext BuyContext = new UnitInfoDefaultContext();

		public readonly IntProperty AttackSum = new IntProperty();
		public readonly IntProperty DefenseSum = new IntProperty();
		public readonly IntProperty ReconDefenseSum = new IntProperty();

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			// Nothing past the base refresh runs until a type is assigned.
			if (Type.Value == null) return;

			var type = Type.Value;
			BuyContext.Set(type, TroopsOwnerType.Own);
			RequiredObjectsContext.Set(user, type, UnitInfoContext.UnitSource.Default);
			var troopTechLevel = TroopsHelper.GetTroopTechLevel(user, type);
			// A null tech level from the helper is shown as 0.
			TechLevel.Set(troopTechLevel == null ? 0 : troopTechLevel.Value);
			Name.Set(type.Name);
		}

		protected override void RefreshUnitKindInfo(UserReadGuard user)
		{
			base.RefreshUnitKindInfo(user);
			// Recon units get only a recon total, and every other kind gets attack and
			// average-defender totals. The totals that do not apply are set to 0, so values left
			// from a previously shown type are overwritten.
			AttackSum.Set(Type.Value.TroopsInfo.KindId != TroopsKindId.Recon
				? (int)user.Troops.GetPureAttackPower(Type) : 0);
			DefenseSum.Set(Type.Value.TroopsInfo.KindId != TroopsKindId.Recon
				? (int)user.Troops.GetPureAverageDefenderPower(Type) : 0);
			ReconDefenseSum.Set(Type.Value.TroopsInfo.KindId == TroopsKindId.Recon
				? (int)user.Troops.GetPureReconPower(Type) : 0);
		}
	}
}
