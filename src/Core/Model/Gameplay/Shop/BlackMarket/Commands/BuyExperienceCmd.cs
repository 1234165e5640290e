/*
 * Buys the experience still needed for the next level, capped at a configured maximum amount. The
 * constructor reads the current level and sends level + 1 as the command input. Validate caches
 * the capped amount and the price and rejects users at or above SaleableExperienceMaxLevel.
 * PreEdit spends the price and adds the points, keeping the LevelUpUndoState that Undo passes back
 * to RemovePoints.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
	public class BuyExperienceCmd : UserEditCmd<int, BuyExperienceCmd.Output>
	{
		private Resources _price;
		private long _experience;
		private LevelUpUndoState _undoState;

		public BuyExperienceCmd()
		{
			using (var user = AppModel.ReadUser())
				Init("BlackMarket.BuyExperience", user.Experience.Level + 1);
		}

		protected override void Validate(UserReadGuard user, int nextLevel)
		{
			var data = AppModel.Settings.Features.BlackMarket;
			_experience = user.Experience.GetNeededExperience();
			// Caps the amount: if 5000 points are needed and SaleableExperienceMaxCount is 3000,
			// only 3000 are bought.
			var isSaleable = _experience > data.SaleableExperienceMaxCount;
			if (isSaleable)
				_experience = data.SaleableExperienceMaxCount;
			_price = user.Shop.GetExperiencePrice();
			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy experience");
			// A SaleableExperienceMaxLevel of 0 or less disables this check; with 20, users at
			// level 20 or higher are rejected.
			if (data.SaleableExperienceMaxLevel > 0 && data.SaleableExperienceMaxLevel <= user.Experience.Level)
				throw new ClientLogicException(ErrorCode.BlackMarket_SaleableExperienceMaxLevelReached, "Saleable experience max level reached");
		}

		protected override void PreEdit(UserEditGuard user, int input)
		{
			user.Resources.Substract(_price);
			_undoState = user.Experience.AddPoints(_experience, false);
		}

		protected override bool Undo(UserEditGuard user, int input)
		{
			user.Resources.Add(_price);
			user.Experience.RemovePoints(_undoState, _experience);
			return false;
		}

		public class Output
		{
			[JsonAttribute("Item1")]
			public double GoldMoney;
			[JsonAttribute("Item2")]
			public long Experience;
		}
	}
}
