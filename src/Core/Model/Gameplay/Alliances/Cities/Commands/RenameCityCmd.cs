/*
 * Renames the user's alliance city for a price taken from static data. Validate checks the name
 * and the user's membership, city and trial status, plus both the general city permission and the
 * specific rename permission. It then records the price and the current name. PreEdit charges the
 * price and sets the new name at once, raising the city's change event. Edit swaps the local
 * charge for the price the server returns, and Undo restores the old name and refunds.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class RenameCityCmd : UserEditCmd<RenameCityCmd.Input, RenameCityCmd.Output>
    {
        /// <summary>
        /// _price and _prevName are filled in Validate and read by PreEdit, Edit and Undo, so
        /// Validate must run first.
        /// </summary>
        private Resources _price;
        private string _prevName;

        public RenameCityCmd(string name)
        {
            const string cmdName = "RenameCity";
            var input = new Input
            {
                Name = name
            };

            Init(cmdName, input);
        }

        private void ValidateCityPermissions(UserReadGuard user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted,
                    "Operation not permitted");
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Names must have 1 to 40 characters. Null or empty names get the same error code as
            // overlong ones.
            if (string.IsNullOrEmpty(input.Name) || input.Name.Length > 40)
                throw new ClientLogicException(ErrorCode.AllianceCity_TooLongName, "Too long alliance city name");

            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity,
                    "No alliance city discovered");

            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod,
                    "User is on trial period");

            ValidateCityPermissions(user);

            // Beyond the general city permission, the city must also allow renaming.
            if (!user.Alliance.City.HasPermission(CityPermissions.Rename))
                throw new ClientLogicException(ErrorCode.AllianceCity_RenamingForbidden,
                    "Alliance city renaming forbidden");

            // The price is captured here so later edits use this value even if static data
            // changes.
            _price = StaticData.Current.AllianceCityData.RenamePrice;
            _prevName = user.Alliance.City.Name;

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                    "Not enough resources to buy hits");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_price);
            user.Alliance.City.Name = input.Name;
            user.Alliance.City.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Example: local price 100, server price 80. 100 is added back and 80 taken, so the
            // net charge is 80.
            if (output.Price.NotEquals(_price))
            {
                user.Resources.Add(_price);
                user.Resources.Substract(output.Price);
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Restores the name captured in Validate and raises the change event again so
            // listeners see the old name.
            user.Resources.Add(_price);
            user.Alliance.City.Name = _prevName;
            user.Alliance.City.OnChanged.Enqueue();

            return false;
        }

        public class Input
        {
            [Json("n")]
            public string Name;
        }

        public class Output
        {
            [Json("p")]
            public Resources Price;
        }
    }
}
