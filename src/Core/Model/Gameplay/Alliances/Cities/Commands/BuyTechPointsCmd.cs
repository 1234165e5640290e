/*
 * Buys the tech points a city technology still lacks for its next level, paid with the user's
 * resources. Validate finds the technology in the city and its static type, and rejects it while
 * it is under construction or already at its last level. It then asks the shop for the next
 * level's point price and converts the shortfall into a charge. The charge goes into Price, which
 * the base class applies.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class BuyTechPointsCmd : BuyAllianceResourcesBaseCmd<BuyTechPointsCmd.Input>
    {
        public BuyTechPointsCmd(int typeId, bool upgradeTechnology)
        {
            const string cmdName = "BuyTechPoints";

            var input = new Input()
            {
                TypeId = typeId,
                UpgradeTechnology = upgradeTechnology
            };

            Init(cmdName, input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Permissions and trial status are checked only when UpgradeTechnology is set.
            ValidateAllianceCity(user, input.UpgradeTechnology);

            var technology = user.Alliance.City.Technology[input.TypeId];
            // A null entry for the id is reported as a not-found error.
            if (technology == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Technology not found!");

            // Any set finish time means an upgrade is running, and points can't be bought then.
            if (technology.ConstructionObjInfo.ConstructionFinishTime != null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyIsUpgrading,
                    "Cant buy tech points when technology is upgrading");

            int nextLevel = technology.ConstructionObjInfo.Level + 1;

            var techType = StaticData.Current.AllianceCityData.TechnologyTypes.FirstOrDefault(t => t.Id == input.TypeId);
            if (techType == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyNotFound, "Not found");
            // Levels count from 1 to LevelInfos.Count. With 3 level infos, a technology at level 2
            // may buy for level 3, while one at level 3 is rejected.
            if (nextLevel > techType.LevelInfos.Count)
                throw new ClientLogicException(ErrorCode.AllianceCity_TechnologyIsAlreadyOfMaxLevel,
                    "City technology reaches top level");

            double requiredPoints = user.Shop.GetAllianceTechPrice(techType, nextLevel).TechPoints;
            double availablePoints = user.Alliance.City.Resources.TechPoints;
            // Refused when the city already holds enough points, so pointsToBuy is always
            // positive.
            if (availablePoints >= requiredPoints)
                throw new ClientLogicException(ErrorCode.AllianceCity_CannotBuyTechPoints,
                    "Unable to buy more tech points");

            // Example: 500 points are required and 320 held, so 180 are bought and multiplied by
            // the per-point crystal rate.
            double pointsToBuy = requiredPoints - availablePoints;
            double priceCrystals = pointsToBuy * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals;

            Price = Resources.FromGoldMoney(priceCrystals);
            if (!user.Resources.IsEnough(Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        public class Input
        {
            [Json("t")]
            public int TypeId;

            [Json("b")]
            public bool UpgradeTechnology;
        }
    }
} 
