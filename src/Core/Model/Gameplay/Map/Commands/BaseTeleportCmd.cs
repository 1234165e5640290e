using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    /// <summary>
    /// Moves the user's sector to another place on the map by spending a bought teleport item:
    /// SectorTeleport for a directed teleportation, SectorTeleportRandom for a random one. The item
    /// is taken before the server answers and given back if it refuses. The sector is then moving
    /// until the server reports the result in a message (TeleportationSucceeded or
    /// TeleportationFailed), so the command marks it as moving and starts the delay to the next
    /// teleportation of the same kind.
    /// </summary>
    public abstract class BaseTeleportCmd<TIn> : UserEditCmd<TIn, TeleportOutput>
    {
        private readonly bool _isRandom;
        private readonly MapPos _targetPos;
        private UserBmiData _removedItem;

        protected BaseTeleportCmd(bool isRandom, MapPos targetPos)
        {
            _isRandom = isRandom;
            _targetPos = isRandom ? null : targetPos;
        }

        public bool IsRandom
        {
            get { return _isRandom; }
        }

        private int ItemTypeId
        {
            get { return (int)(_isRandom ? BlackMarketItemId.SectorTeleportRandom : BlackMarketItemId.SectorTeleport); }
        }

        /// <summary>
        /// Whether the feature this variant of teleportation belongs to is on.
        /// </summary>
        protected abstract bool IsFeatureEnabled { get; }

        /// <summary>
        /// Marks the sector as moving in the map state of this variant.
        /// </summary>
        protected abstract void SetMoving(MapWrapper map);

        protected override void Validate(UserReadGuard user, TIn input)
        {
            if (!IsFeatureEnabled)
                throw new ClientLogicException(ErrorCode.Generic_FunctionalityIsDisabled, "Sector teleportation is disabled");

            if (!_isRandom && _targetPos == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "No target position");

            if (user.Map.StateId != MapStateId.Active)
                throw new ClientLogicException(ErrorCode.Sector_TeleportationIsNotAvailable, "Sector is not active");

            // A null time left means the user never teleported; zero or less means the delay has
            // passed.
            TimeSpan? timeLeft = _isRandom
                ? user.Map.TimeToNextRandomTeleportation
                : user.Map.TimeToNextDirectTeleportation;
            if (timeLeft != null && timeLeft.Value.TotalSeconds > 0)
                throw new ClientLogicException(ErrorCode.Sector_TeleportationTooOften, "Cannot teleport so often");

            if (!_isRandom && user.MapPos != null && new MapPosStruct(user.MapPos) == new MapPosStruct(_targetPos))
                throw new ClientLogicException(ErrorCode.Sector_TeleportationIsNotAvailable, "Sector is already there");

            if (StaticData.Current.BlackMarketData.GetType(ItemTypeId) == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item not found!");

            // The item must already be bought; the command spends it and charges no currency.
            if (!user.BlackMarket.HasItems(ItemTypeId))
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "User has no item");
        }

        protected override void PreEdit(UserEditGuard user, TIn input)
        {
            // The removed instance is kept so that Undo can add back that same item.
            _removedItem = user.BlackMarket.RemoveActiveItem(ItemTypeId);
        }

        protected override void Edit(UserEditGuard user, TIn input, TeleportOutput output)
        {
            ApplyMove(user, output);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, TIn input, TeleportOutput output)
        {
            // The refreshed user already holds the server's map state; only the notice is left.
            user.Notifications.ItemActivated(StaticData.Current.BlackMarketData.GetType(ItemTypeId), false);
        }

        protected override bool Undo(UserEditGuard user, TIn input)
        {
            if (_removedItem != null)
                user.BlackMarket.AddItem(_removedItem);
            return false;
        }

        private void ApplyMove(UserEditGuard user, TeleportOutput output)
        {
            DateTime now = user.Normalization.Time;
            if (_isRandom)
                user.Map.LastRandomTeleportationTime = now;
            else
                user.Map.LastTeleportationTime = now;

            SetMoving(user.Map);
            user.Map.ChangingToMapPos = output != null && output.MapPos != null ? output.MapPos : _targetPos;

            user.Notifications.ItemActivated(StaticData.Current.BlackMarketData.GetType(ItemTypeId), false);
        }
    }
}
