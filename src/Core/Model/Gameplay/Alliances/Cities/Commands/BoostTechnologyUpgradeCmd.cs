/*
 * Pays to finish an alliance city technology upgrade at once, following a Validate, PreEdit, Edit,
 * Undo sequence. Validate rejects users outside an alliance or on trial and alliances without a
 * city. It then finds the technology by type id, requires a construction finish time and prices
 * the boost from the technology. PreEdit deducts the price before the server answers. Edit returns
 * the difference when the server's amount differs, and Undo refunds the whole price. The price is
 * kept in _price between these calls.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class BoostTechnologyUpgradeCmd : UserEditCmd<BoostTechnologyUpgradeCmd.Input, Resources>
    {
        private Resources _price;

        public BoostTechnologyUpgradeCmd(int technologyTypeId)
        {
            Init("BoostTechnologyUpgrade", new Input { TechnologyTypeId = technologyTypeId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance member");

            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "Alliance member is on trial period");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No alliance city found");

            // Takes the first technology with a matching type id; none found raises
            // TechnologyNotFound.
            var technology = user.Alliance.City.Technology.Technologies.FirstOrDefault(tech => tech.TypeId == input.TechnologyTypeId);
            if (technology == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Technology not found!");

            // The finish time is only checked for null; the price below is computed from the
            // technology object.
            var finishTime = technology.ConstructionObjInfo.ConstructionFinishTime;
            if (finishTime == null)
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object is not upgrading");

            _price = user.Shop.GetInstantAllianceTechPrice(technology);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_price);
        }

        /// <summary>
        /// Example: price 50, server amount 50, nothing changes. Price 50, server amount 30, the
        /// difference of 20 is added back.
        /// </summary>
        protected override void Edit(UserEditGuard user, Input input, Resources output)
        {
            if (!_price.Equals(output))
                user.Resources.Add(_price.Substract(output));
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_price);
            return false;
        }

        /// <summary>
        /// Request body carrying only the technology type id under key "t".
        /// </summary>
        public class Input
        {
            [Json("t")]
            public int TechnologyTypeId;
        }
    }
}
