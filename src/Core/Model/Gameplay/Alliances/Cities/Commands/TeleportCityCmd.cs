/*
 * Moves the alliance city to a new map position by using up a teleport item the user owns.
 * Validate checks membership, the city, that the alliance isn't being deleted, the city permission
 * and trial status. It also checks a cooldown since the last move, that the target differs from
 * the current spot, and that the item exists and is owned. PreEdit removes one active teleport
 * item and keeps it, so Undo can put that same item back.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class TeleportCityCmd : UserEditCmd<TeleportCityCmd.Input, TeleportCityCmd.Output>
    {
        public TeleportCityCmd(MapPos pos)
        {
            const string cmdName = "TeleportCity";

            var input = new Input()
            {
                Pos = pos
            };

            Init(cmdName, input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "No city found");

            if (user.Alliance.DeletionInProgress)
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance deletion is in progress");

            ValidateCityPermissions(user);
            ValidateAllianceNovice(user);

            var now = user.Normalization.Time;
            var lastTime = user.Alliance.City.LastTeleportationTime;
            if (lastTime != null)
            {
                // Example: with a period of 24 hours and a last move 10 hours ago, 10 < 24, so the
                // move is refused. A city never moved has no last time and skips this check.
                if ((now - lastTime.Value).TotalHours < StaticData.Current.AllianceCityData.AllianceCityTeleportationPeriodHours)
                {
                    throw new ClientLogicException(ErrorCode.AllianceCity_CantMoveCityOften, "Cannot move city often");
                }
            }

            // Compares against the city's own current position only.
            if (user.Alliance.City.MapPos == new MapPosStruct(input.Pos))
                throw new ClientLogicException(ErrorCode.AllianceCity_PositionIsTaken, "Position taken");

            var itemType = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.AllianceCityTeleport);
            if (itemType == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item not found!");
            // The item type must exist in static black market data, and the user must own items of
            // that type.
            if (!user.BlackMarket.HasItems(itemType))
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "User has no item");
        }

        private void ValidateAllianceNovice(UserReadGuard user)
        {
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod,
                    "Alliance member is on trial period");
        }

        private void ValidateCityPermissions(UserReadGuard user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted,
                    "Operation is not permitted");
        }

        /// <summary>
        /// The item removed in PreEdit; Undo hands this same object back.
        /// </summary>
        private UserBmiData _removedItem;

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _removedItem = user.BlackMarket.RemoveActiveItem((int) BlackMarketItemId.AllianceCityTeleport);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.BlackMarket.AddItem(_removedItem);
            return false;
        }

        public class Input
        {
            [Json("p")]
            public MapPos Pos;
        }

        public class Output
        {
            [Json("i")]
            public BlackMarketItemId UsedItemTypeId;
        }
    }
}
