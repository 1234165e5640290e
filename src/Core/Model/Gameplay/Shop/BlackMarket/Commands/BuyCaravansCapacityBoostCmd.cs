/*
 * Buys a caravan capacity boost, paid from resources, that raises the user's caravan capacity
 * percent up to a fixed maximum. Validate resolves the boost type by id, checks the balance and
 * rejects the purchase once the maximum is reached. PreEdit saves the previous nullable percent,
 * adds the boost with a cap, and recomputes acceleration; Undo restores the saved value, refunds
 * the price and recomputes again.
 */
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
	public class BuyCaravansCapacityBoostCmd : UserEditCmd<BuyCaravansCapacityBoostCmd.Input, Void>
	{
		private CaravansCapacityBoostType _boostType;
		/// <summary>
		/// Kept nullable so Undo can restore the no-boost state exactly rather than writing zero.
		/// </summary>
		private int? _caravanCapacityPercent;

		public BuyCaravansCapacityBoostCmd(CaravansCapacityBoostTypeId typeId)
		{
			EventCategory = EventCategory.Shop;
			Init("BlackMarket.BuyCaravansCapacity", new Input {CaravansBoostId = typeId});
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			_boostType = StaticData.Current.BlackMarketData.CaravansCapacityBoosts.FirstOrDefault(b=>b.TypeId == input.CaravansBoostId);
			if (_boostType == null)
				throw new ClientLogicException(ErrorCode.BlackMarket_InvalidCaravansCapacityBoostId, "Invalid caravans boost id");

			if (!user.Resources.IsEnough(_boostType.Price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy offer");

			// A null boost always passes this check; only a stored value at or above
			// MaxCaravansCapacityBoost is rejected.
			if (user.ConstructionData.CaravanCapacityPercentBoost.HasValue && user.ConstructionData.CaravanCapacityPercentBoost.Value >= StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost)
				throw new ClientLogicException(ErrorCode.BlackMarket_CaravansCapacityBoostLimitReached, "Maximum boost reached");
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			user.Resources.Substract(_boostType.Price);

			_caravanCapacityPercent = user.ConstructionData.CaravanCapacityPercentBoost;
			// Null counts as 0, and the sum is capped: current 30, boost 20 and max 40 give 40.
			user.ConstructionData.CaravanCapacityPercentBoost = System.Math.Min((user.ConstructionData.CaravanCapacityPercentBoost ?? 0) + _boostType.BoostValue,
				StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost); 
			// Called after every change to the percent, here and in Undo, so values derived from
			// it are recomputed at the user's normalized time.
			user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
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
			user.Resources.Add(_boostType.Price);
			user.ConstructionData.CaravanCapacityPercentBoost = _caravanCapacityPercent;
			user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
			return false;
		}

		private void Notify(UserEditGuard user)
		{
			user.Notifications.BlackMarketCaravanBoostBought();
		}

		public class Input
		{
			[JsonAttribute("i")]
			public CaravansCapacityBoostTypeId CaravansBoostId;
		}
	}
}
