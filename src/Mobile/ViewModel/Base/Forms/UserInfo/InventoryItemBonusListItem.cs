/*
 * Turns one inventory bonus entry into display values for a list row. Set copies the attack flag,
 * formats the bonus and new values as percentages, and maps the troop group to a localized title
 * and a group index from 0 to 3. Each pair of enum members, such as Infantry and Infantry2, shares
 * one title and index.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	public class InventoryItemBonusListItem : SimpleContext, ISettableContext<InventoryItemBonusListItem.Params>
	{
		public class Params
		{
			public double NewValue;
			public double BonusValue;
			public TroopsGroupId Group;
			public bool IsAttacking;
		}

		public readonly StringProperty NewValue = new StringProperty();
		public readonly StringProperty Value = new StringProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly IntProperty GroupId = new IntProperty();
		public readonly BoolProperty EffectType = new BoolProperty();

		public void Set(Params value)
		{
			EffectType.Set(value.IsAttacking);
			// The plus sign is literal and the double uses default formatting, so a BonusValue of
			// 12.5 shows as "+12.5%" with no rounding.
			Value.Set(string.Format("+{0}%", value.BonusValue));
			NewValue.Set(string.Format("+{0}%", value.NewValue));
			// A group not listed here leaves Title and GroupId as they were, so a reused row keeps
			// its previous values.
			switch(value.Group)
			{
				case TroopsGroupId.Infantry:
				case TroopsGroupId.Infantry2:
					Title.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
					GroupId.Set(0);
					break;
				case TroopsGroupId.Armoured:
				case TroopsGroupId.Armoured2:
					Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
					GroupId.Set(1);
					break;
				case TroopsGroupId.Artillery:
				case TroopsGroupId.Artillery2:
					Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
					GroupId.Set(2);
					break;
				case TroopsGroupId.Aerospace:
				case TroopsGroupId.Aerospace2:
					Title.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"));
					GroupId.Set(3);
					break;
			}
		}
	}
}
