/*
 * Buys a resource mining boost for titanite, uranium or money. The constructor accepts only those
 * three boost types. Validate resolves the static boost definition from the type and
 * input.ResourceBoostPercentage, then PreEdit adds that boost to the user's construction data at
 * the normalized time with the auto-renewal flag. Undo removes it again. The boost type resolved
 * in Validate is kept for PreEdit and Undo.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyResourceMiningBoostCmd : BuyBoostCmd
    {
        private readonly BoostTypeId _boostTypeId;
        private ResourceMiningBoostType _boostType;

        public BuyResourceMiningBoostCmd(BoostTypeId boostTypeId, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            // Any other boost type throws ArgumentException, so a constructed command always
            // carries one of these three.
            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:
                    _boostTypeId = boostTypeId;
                    break;
                default:
                    throw new ArgumentException("boostType");
            }
        }

        protected override void FillInput(UserReadGuard user, Input input)
        {
            // Only the type is set; ObjectId stays null for the base price lookup.
            input.TypeId = _boostTypeId;
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            base.Validate(user, input);

            // When no static boost matches the type and percentage, the lookup returns null and
            // the purchase is rejected below.
            _boostType = StaticData.GetResourceMiningBoostType(input.TypeId, input.ResourceBoostPercentage);
            if (_boostType == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "Could not found boost");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.ConstructionData.AddMiningBoost(user.Normalization.Time, _boostType, input.AutoRenewal);
            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Removes every entry in ResourceMiningBoosts that has the same boost type id.
            user.ConstructionData.ResourceMiningBoosts.RemoveAll(b => b.TypeId == _boostType.BoostTypeId);

            return base.Undo(user, input);
        }
    }
}
