/*
 * Buys extra favorite-user slots, paid from resources. Validate resolves the boost type by id,
 * checks the balance and rejects the purchase once the current extra count has reached
 * MaxExtraFavoriteUsersLimit. PreEdit saves the old count, adds the boost with a cap at that limit
 * and subtracts the price. Undo restores the saved count and refunds the price. Edit and
 * EditOnFullUserRefresh only raise the purchase notification.
 */
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
	public class BuyExtraFavoriteUsersCmd : UserEditCmd<BuyExtraFavoriteUsersCmd.Input, Void>
	{
		private ExtraFavoriteUsersBoostType _boostType;
		/// <summary>
		/// Count before PreEdit, so Undo restores it exactly even when the cap cut the increase
		/// short.
		/// </summary>
		private int _extraFavoriteUsersCount;

		public BuyExtraFavoriteUsersCmd(ExtraFavoriteUsersBoostTypeId typeId)
		{
			EventCategory = EventCategory.Shop;
			Init("BlackMarket.BuyExtraFavoriteUsers", new Input {BoostId = typeId});
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			// SingleOrDefault throws if two boosts share an id; no match yields null and the
			// invalid-id error.
			_boostType = StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts.SingleOrDefault(type => type.TypeId == input.BoostId);
			if (_boostType == null)
				throw new ClientLogicException(ErrorCode.BlackMarket_InvalidExtraFavoriteUsersBoostId, "Invalid favorites boost id");

			if (!user.Resources.IsEnough(_boostType.Price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");

			if (user.KnownUsers.ExtraFavoriteUsersCount >= StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit)
				throw new ClientLogicException(ErrorCode.BlackMarket_MaximumExtraFavoriteUsersReached, "Maximum extra favorite users reached");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			_extraFavoriteUsersCount = user.KnownUsers.ExtraFavoriteUsersCount;
			// Capped at the limit: current 8, boost 5 and limit 10 give 10, so part of a boost can
			// be lost near the cap.
			user.KnownUsers.ExtraFavoriteUsersCount = System.Math.Min(user.KnownUsers.ExtraFavoriteUsersCount + _boostType.BoostValue, StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
			user.Resources.Substract(_boostType.Price);
		}

		protected override void Edit(UserEditGuard user, Input input, Void output)
		{
			Notify(user);
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output)
		{
			Notify(user);
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			user.KnownUsers.ExtraFavoriteUsersCount = _extraFavoriteUsersCount;
			user.Resources.Add(_boostType.Price);
			return false;
		}

		private void Notify(UserEditGuard user)
		{
			user.Notifications.BlackMarketExtraUsersBought();
		}

		public class Input
		{
			[JsonAttribute("i")]
			public ExtraFavoriteUsersBoostTypeId BoostId;
		}
	}
}
