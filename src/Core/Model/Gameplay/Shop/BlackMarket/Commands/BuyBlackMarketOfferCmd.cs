/*
 * Buys one black-market offer, either troops or a single drawing part, paid from the user's
 * resources. Validate looks up the object type and price, checks level, daily-limit, sale-window
 * and count rules, and caches the type and price in fields. PreEdit, Edit, Undo and Notify all
 * read those fields, so Validate must run before them. PreEdit grants the goods, updates the
 * purchase counters and subtracts the price, and Undo reverses each of those steps with the same
 * cached values. Edit applies the server's tournament statistics, completes troop quests and
 * notifies; EditOnFullUserRefresh only notifies.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
	public class BuyBlackMarketOfferCmd : UserEditCmd<BuyBlackMarketOfferCmd.Input, BuyBlackMarketOfferCmd.Output>
	{
		/// <summary>
		/// Price from the shop for this type; for troops it is scaled by Number in Validate, and
		/// Undo refunds exactly this value.
		/// </summary>
		private Resources _price;
		private SceneObjectType _type;

		public BuyBlackMarketOfferCmd(int typeId, int number)
		{
			EventCategory = EventCategory.Shop;
			Init("BlackMarket.Buy", new Input
			{
				TypeId = typeId,
				Number = number
			});
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
			var data = StaticData.Current.BlackMarketData;
			_type = StaticData.GetObjectType(input.TypeId);
			_price = user.Shop.GetBlackMarketPrice(input.TypeId);
            // Only troop prices get Scale(input.Number), so the balance check and the later
            // subtraction use the count-adjusted price; drawing prices are used exactly as
            // GetBlackMarketPrice returns them.
            if ( _type.TroopsInfo!=null )
                _price.Scale(input.Number);
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            // A non-null SupportParameters marks strategy troops, which have their own level
            // threshold and limit counter; other troops use the general level threshold, plus an
            // extra threshold for missiles, and the plain troop counter.
            if (_type.TroopsInfo != null)
            {
                if (_type.TroopsInfo.SupportParameters == null && user.Experience.Level < data.TroopsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                if (_type.TroopsInfo.SupportParameters == null && _type.TroopsInfo.GroupId == TroopsGroupId.Missile && 
                    user.Experience.Level < data.MissilesMinimalUserLevel)
                {
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                }
                if (_type.TroopsInfo.SupportParameters != null && user.Experience.Level < data.StrategyTroopsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                // Counters hold purchases already made and are compared with >=, so with a limit
                // of 3 and a count of 3 the next purchase is rejected.
                if (_type.TroopsInfo.SupportParameters == null && user.BlackMarket.TroopsPurchasesCount >= data.TroopsPurchasesDailyLimit)
                    throw new ClientLogicException(ErrorCode.BlackMarket_TroopsPurchaseDailyLimitReached, "Daily limit of purchased troops is reached");
                if (_type.TroopsInfo.SupportParameters != null && user.BlackMarket.StrategyTroopsPurchasesCount >= data.StrategyTroopsPurchasesDailyLimit)
                    throw new ClientLogicException(ErrorCode.BlackMarket_StrategyTroopsPurchaseDailyLimitReached, "Daily limit of purchased strategy troops is reached");
                // SingleOrDefault throws if two entries share this type id; a missing entry, or
                // one whose SaleToDateTime is earlier than the user's normalized time, is rejected
                // as an invalid type.
                var troopData = data.TroopTypes.SingleOrDefault(type => (int) type.TroopsTypeId == _type.Id);
                if (troopData == null || troopData.SaleToDateTime.HasValue && troopData.SaleToDateTime.Value < user.Normalization.Time)
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid troops type");
                // Both bounds are inclusive: with MinCount 5 and MaxCount 50, any Number from 5 to
                // 50 passes.
                if (input.Number > troopData.MaxCount || input.Number < troopData.MinCount)
                    throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Invalid troops count set");
            }
            else if (_type.DrawingInfo != null)
	        {
	            // A drawing price with BlackCrystals above zero counts as wasPurchased. That case
	            // skips the level check and the limit check, and also the nearest-technology check
	            // when SellNearestNeededDrawings is on; in return the exact part must not already
	            // be owned.
	            var wasPurchased = _price != null && _price.BlackCrystals > 0;

                if (!wasPurchased && user.Experience.Level < data.DrawingsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
	            if (!wasPurchased && user.BlackMarket.DrawingsPurchasesCount >= data.DrawingsPurchasesDailyLimit)
	                throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPurchaseDailyLimitReached, "Daily limit of purchased drawings is reached");
	            var techTypeId = StaticData.GetTechnologyId(_type.Id);
	            int sellLevel;
	            // With the feature off, the drawing's technology must have an entry in
	            // PriceByTechnologyId.
	            if (AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings == false && !data.PriceByTechnologyId.TryGetValue(techTypeId, out sellLevel))
	                throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid drawing type");

	            if (AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings)
	            {
	                // All returns true when no nearest technology matches, and also when the list
	                // is empty, so both cases are rejected.
	                if (!wasPurchased && user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().All(type => type.Id != techTypeId))
	                {
	                    throw new ClientLogicException(ErrorCode.BlackMarket_TechnologyShouldBeNearestToLearn,
	                        "Technology should be nearest to learn");
	                }
	            }
	            else
	            {
	                // With the feature off, a drawing is sellable when the user already has the
	                // technology (the indexer returns non-null) or when it is one of the nearest
	                // unlearned technologies with drawings.
	                var tech = user.Technologies[techTypeId];
	                if (tech == null &&
	                    !user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().Any(type => type.Id == techTypeId))
	                {
	                    throw new ClientLogicException(ErrorCode.BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn,
	                        "Technology should be learned or be nearest to learn");
	                }
	            }
                // Part numbers start at zero: PartsCount 4 accepts Number 0 to 3. Notify later
                // reports Number + 1.
                if (input.Number >= _type.DrawingInfo.PartsCount)
                    throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Wrong part number");
                if (wasPurchased)
                {
                    var drawings = user.Drawings;
                    // Checked only for wasPurchased, so the same part cannot be bought twice at a
                    // black-crystal price.
                    if (drawings.HasDrawingPart(new DrawingPart { TypeId = _type.Id, Part = input.Number}))
                        throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPartAlreadyPurchased, "Drawing part is already purchased");
                }
	        }
	        else
                throw new ClientLogicException("Can buy only troops or drawings");
		}

		/// <summary>
		/// Grants the goods first and then subtracts the cached price, in the reverse order of
		/// Undo's steps.
		/// </summary>
		protected override void PreEdit(UserEditGuard user, Input input)
		{
            if (_type.TroopsInfo != null)
				BuyTroopsOffer(user, input.Number);
            else if (_type.DrawingInfo != null)
				BuyDrawingOffer(user, input.Number);
			user.Resources.Substract(_price);
			user.Buying.Update(true, false);
		}

		/// <summary>
		/// The tournament point diff comes from the server output; quest completion runs only for
		/// troops, using the type id as TroopsTypeId and the bought count.
		/// </summary>
		protected override void Edit(UserEditGuard user, Input input, Output output)
		{
			user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);
			if (_type.TroopsInfo != null)
				QuestCompletionByTroops.TryComplete(user, (TroopsTypeId)_type.Id, input.Number);
			Notify(user, input);
		}

		/// <summary>
		/// Only the notification is repeated here; tournament statistics and quest completion are
		/// not applied.
		/// </summary>
		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
		{
			Notify(user, input);
		}

		/// <summary>
		/// Mirrors PreEdit step for step with the same cached type and price.
		/// </summary>
		protected override bool Undo(UserEditGuard user, Input input)
		{
			if (_type.TroopsInfo != null)
				UndoBuyTroopsOffer(user, input.Number);
			else if (_type.DrawingInfo != null)
				UndoBuyDrawingOffer(user, input.Number);
			user.Resources.Add(_price);
			user.Buying.Update(true, false);
			return false;
		}

		/// <summary>
		/// Drawing notifications carry Number + 1, so the zero-based part index is reported as a
		/// one-based number.
		/// </summary>
		private void Notify(UserEditGuard user, Input input)
		{
			if (_type.TroopsInfo != null)
				user.Notifications.BlackMarketTroopsBought(input.TypeId, input.Number);
			else if (_type.DrawingInfo != null)
				user.Notifications.BlackMarketDrawingBought(input.TypeId, input.Number + 1);
			else
				user.Notifications.BlackmarketItemBought(null);
		}

		/// <summary>
		/// The drawing counter increases only when BlackCrystals is zero within double.Epsilon,
		/// which matches Validate applying the drawing limit only when the price is not in black
		/// crystals.
		/// </summary>
		private void BuyDrawingOffer(UserEditGuard user, int partNum)
		{
			var d = new DrawingPart
			{
				TypeId = _type.Id,
				Part = partNum,
			};
			user.Drawings.AddDrawingPart(d);

			if (Math.Abs(_price.BlackCrystals) <= double.Epsilon)
				user.BlackMarket.DrawingsPurchasesCount += 1;
		}

		/// <summary>
		/// Removes the same part and decrements the counter under the same condition that
		/// BuyDrawingOffer used to increment it.
		/// </summary>
		private void UndoBuyDrawingOffer(UserEditGuard user, int partNum)
		{
			var d = new DrawingPart
			{
				TypeId = _type.Id,
				Part = partNum,
			};
			user.Drawings.RemoveDrawingPart(d);

			if (Math.Abs(_price.BlackCrystals) <= double.Epsilon)
				user.BlackMarket.DrawingsPurchasesCount -= 1;
		}

		/// <summary>
		/// Missiles go to MissileStorage and all other troops go to the main troops, which honour
		/// HideTroopsToBunker. The counter is chosen by SupportParameters, as in Validate's limit
		/// check.
		/// </summary>
		private void BuyTroopsOffer(UserEditGuard user, int count)
		{
			var t = new Troops.Troops(_type.Id, count);
			if (_type.TroopsInfo.GroupId == TroopsGroupId.Missile)
			{
				user.Troops.MissileStorage.AddTroops(t);
			}
			else
			{
				user.Troops.AddTroops(t, AppModel.Settings.Features.HideTroopsToBunker);
			}

			if (_type.TroopsInfo.SupportParameters != null)
				user.BlackMarket.StrategyTroopsPurchasesCount += 1;
			else
				user.BlackMarket.TroopsPurchasesCount += 1;

			user.Stats.TroopsBuilt(t);
		}

		/// <summary>
		/// Exact inverse of BuyTroopsOffer: same storage choice, same counter decremented, and the
		/// stats entry cancelled.
		/// </summary>
		private void UndoBuyTroopsOffer(UserEditGuard user, int count)
		{
			var t = new Troops.Troops(_type.Id, count);
			if (_type.TroopsInfo.GroupId == TroopsGroupId.Missile)
			{
				user.Troops.MissileStorage.RemoveTroops(t);
			}
			else
			{
				user.Troops.RemoveTroops(t, AppModel.Settings.Features.HideTroopsToBunker);
			}

			if (_type.TroopsInfo.SupportParameters != null)
				user.BlackMarket.StrategyTroopsPurchasesCount -= 1;
			else
				user.BlackMarket.TroopsPurchasesCount -= 1;

			user.Stats.TroopsBuiltCanceled(t);
		}

		/// <summary>
		/// Serialized with short JSON keys; the constructor sets only TypeId and Number, and the
		/// remaining optional fields stay null.
		/// </summary>
		public class Input
		{
			[JsonAttribute("i")]
			public int TypeId;
			[JsonAttribute("n")]
			public int Number;

			[JsonAttribute("x")]
			public int? XPos;
			[JsonAttribute("y")]
			public int? YPos;
			[JsonAttribute("m")]
			public bool? Mirorred;
			[JsonAttribute("s")]
			public int? SlotId;
		}

		/// <summary>
		/// Filled from the server response; Edit reads only TournamentUserPointsDiff.
		/// </summary>
		public class Output
		{
			[JsonAttribute("i")]
			public long? SceneObjectId;
			[JsonAttribute("p")]
			public Resources Price;
			[JsonAttribute("g")]
			public List<TournamentStatistics> TournamentUserPointsDiff;
		}
	}
}
