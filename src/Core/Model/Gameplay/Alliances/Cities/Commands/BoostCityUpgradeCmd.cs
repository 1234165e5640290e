/*
 * Pays to finish the alliance city upgrade at once. Validate checks membership, non-trial status,
 * that a city exists and that an upgrade is running. It then prices the boost from the finish time
 * and checks funds. PreEdit deducts that price before the server answers, Edit reconciles it with
 * the amount the server returns, and Undo refunds the full price.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
	public class BoostCityUpgradeCmd : UserEditCmd<Void, Resources>
	{
		/// <summary>
		/// Set in Validate and reused by the later phases, so Validate must run first.
		/// </summary>
		private Resources _price;

		public BoostCityUpgradeCmd()
		{
			Init("BoostCityUpgrade", null);
		}

		protected override void Validate(UserReadGuard user, Void input)
		{
			if (!user.Alliance.HasAlliance)
				throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User not in alliance");

			if (user.Alliance.UserIsTrial)
				throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod, "User is on trial period");

			if (!user.Alliance.City.HasAllianceCity)
				throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity, "Alliance has no city");

			var finishTime = user.Alliance.City.UpgradeFinishTime;
			if (finishTime == null)
				throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "City is not upgrading");

			_price = user.Shop.GetInstantAllianceCityPrice(finishTime.Value);
			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
		}

		protected override void PreEdit(UserEditGuard user, Void input)
		{
			user.Resources.Substract(_price);
		}

		/// <summary>
		/// When the server's amount differs, the difference between the price and that amount is
		/// added back. Example: price 100, server amount 80, so 20 is returned.
		/// </summary>
		protected override void Edit(UserEditGuard user, Void input, Resources output)
		{
			if (!_price.Equals(output))
				user.Resources.Add(_price.Substract(output));
		}

		protected override bool Undo(UserEditGuard user, Void input)
		{
			user.Resources.Add(_price);
			return false;
		}
	}
}
