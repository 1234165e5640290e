/*
 * Buys exactly the alliance cash the city still lacks for its next level. It pays with the user's
 * resources, at a per-unit crystal rate from static data, and stores the charge in Price for the
 * base class.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class BuyCashCmd : BuyAllianceResourcesBaseCmd<BuyCashCmd.Input>
    {
        public BuyCashCmd(bool upgradeCity)
        {
            const string cmdName = "BuyCash";

            var input = new Input()
            {
                UpgradeCity = upgradeCity
            };

            Init(cmdName, input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Permissions and trial status are checked only when UpgradeCity is set.
            ValidateAllianceCity(user, input.UpgradeCity);

            double availableCash = user.Alliance.City.Resources.Cash;
            int curCityLevel = user.Alliance.City.Level;
            int nextCityLevel = curCityLevel + 1;

            var nextLevel = StaticData.Current.AllianceCityData.GetCityLevelInfo(nextCityLevel);
            // No level info for level + 1 means the city is already at its top level.
            if (nextLevel == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_CityIsAlreadyOnMaxlevel,
                    "City is already on max level");

            double requiredCash = nextLevel.UpgradePriceCash;
            // A city that already holds enough cash for the next level is refused, so the price
            // below is always positive.
            if (availableCash >= requiredCash)
                throw new ClientLogicException(ErrorCode.AllianceCity_CannotBuyCash, "No need to buy more cash");

            // Example: the next level costs 1000 cash and the city holds 400, so 600 is bought. At
            // a rate of 2 per unit, the price passed to FromGoldMoney is 1200.
            double cashToBuy = requiredCash - availableCash;
            double priceCrystals = cashToBuy * StaticData.Current.AllianceCityData.AllianceCashPriceCrystals;

            Price = Resources.FromGoldMoney(priceCrystals);
            if (!user.Resources.IsEnough(Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        public class Input
        {
            [Json("u")]
            public bool UpgradeCity;
        }
    }
} 
