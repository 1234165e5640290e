/*
 * Builds the specification text shown for a promotion offer trophy item. Set runs the base setup
 * and then uses the shared trophy description helper, when it returns text. SetTroopItem looks up
 * the troop's static type and reads its power and defence from the user's troop stats. It adds
 * legendary support maxima when the type has them, multiplies by the item count and rounds. It
 * then writes a localized two-line summary of troop kind and stats into Specification.
 */
using System;
using System.Globalization;

using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes.Core;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
    public class PromotionItemContext : TrophyItemRegularContext
    {
        public readonly StringProperty Specification = new StringProperty();

        public override void Set(UserReadGuard user, Parameters value)
        {
            base.Set(user, value);

            var description = TrophyDescriptionHelper.GetTrophyItemDescription(this);

            // A null or empty description leaves Specification with whatever it already holds.
            if (!description.IsNullOrEmpty())
            {
                Specification.Set(description);
            }
        }

        protected override void SetTroopItem()
        {
            base.SetTroopItem();

            var baseObjectType = StaticData.GetObjectType((int)Params.Troop);

            // A troop counts as legendary when its type has support parameters. This flag picks
            // the extra maxima, the "max" prefix and the kind line.
            var supportType = baseObjectType.TroopsInfo.SupportParameters != null;
            var kind       = (TroopsKindId)TrophyHelper.GetTroopKingId((int)Params.Troop);

            double power;
            double defence;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Recon troops report recon power in place of attack power. For every kind this
                // value is the first format argument.
                power = (kind != TroopsKindId.Recon)
                        ? user.Troops.GetAttackPower      (baseObjectType)
                        : user.Troops.GetReconPower       (baseObjectType);
                defence = user.Troops.GetAverageDefenderPower(baseObjectType);
            }

            if (supportType)
            {
                // Support maxima are added per unit before scaling. For example, base attack 10
                // plus MaxAttack 5 with Count 3 gives 45.
                power   += (kind != TroopsKindId.Recon   ) 
					? baseObjectType.TroopsInfo.SupportParameters.MaxAttack
                    : baseObjectType.TroopsInfo.SupportParameters.MaxIntelligence;
                defence += baseObjectType.TroopsInfo.SupportParameters.MaxDefence;
            }

            power   *= Params.Count;
            // Rounding happens after multiplying, so 2.4 per unit times 3 is 7.2 and shows as 7.
            power    = Math.Round(power);
            defence *= Params.Count;
            defence  = Math.Round(defence);

            {
                // A kind outside the three cases leaves desc empty, so Localize gets an empty key.
                var desc = string.Empty;

                switch (kind)
                {
                    case TroopsKindId.Attacking: desc = "promotionOffer-primaryItem-troopAttack"; break;
                    case TroopsKindId.Defensive: desc = "promotionOffer-primaryItem-troopDefence"; break;
                    case TroopsKindId.Recon:    desc = "promotionOffer-primaryItem-troopRecon"; break;
                }

                // Legendary non-defensive units get the localized max prefix on power; legendary
                // defensive units get it on defence instead.
                var maxAttack  = supportType && kind != TroopsKindId.Defensive
						? (Localizer.Instance.Localize("forms-blackMarket-troops-legendary-max") + " " + power).ToString(CultureInfo.InvariantCulture)
						: power.ToString(CultureInfo.InvariantCulture);
                var maxDefence = supportType && kind == TroopsKindId.Defensive
                            ? (Localizer.Instance.Localize("forms-blackMarket-troops-legendary-max") + " " + defence).ToString(CultureInfo.InvariantCulture)
						: defence.ToString(CultureInfo.InvariantCulture);

                var msg = Localizer.Instance.Localize(desc, maxAttack, maxDefence);
                // Regular troops show their unit group; legendary troops get a fixed legendary
                // label instead.
                var kindInfo = !supportType
                                   ? Localizer.Instance.Localize("forms-unitInfo-troopsType") + " " +
                                     TroopsTypeInfoHelper.GetUnitGroup(baseObjectType.TroopsInfo.GroupId)
                                   : Localizer.Instance.Localize("promotionOffer-primaryItem-legendaryUnit");

                // The kind line comes first, then the stats line.
                Specification.SetFormat("{0}\n{1}", kindInfo, msg);
            }
        }
    }
}
