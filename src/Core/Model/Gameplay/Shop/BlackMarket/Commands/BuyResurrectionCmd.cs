/*
 * Resurrects lost troops, either paid or free. ResurrectionCmd holds the shared flow, and each
 * subclass chooses which loss list it reads and writes. PreEdit snapshots the list, removes the
 * resurrected troops from it, adds those troops to the army and raises a losses-changed event.
 * Edit replaces the list with the server's and corrects the troops if the server returned
 * different ones. Undo removes the troops and restores the snapshot. BuyResurrectionCmd also
 * charges a price and reconciles it with the server's price; BuyFreeResurrectionCmd works on
 * FreeLosses without a price.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands
{
	using Input = ResurrectionCmd.Input;
	using Output = ResurrectionCmd.Output;

	public class BuyResurrectionCmd : ResurrectionCmd
	{
	    /// <summary>
	    /// Price computed in Validate for the requested troops; PreEdit charges it, Edit adjusts it
	    /// and Undo refunds it.
	    /// </summary>
	    private Resources _price;

		public BuyResurrectionCmd(Troops.Troops troops) :
			base("BuyResurrection", troops) { }

		protected override void Validate(UserReadGuard user, Input input)
		{
			_price = user.Shop.GetResurrectionPrice(input.Troops);
			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to resurrect troops");
		}

	    protected override void PreEdit(UserEditGuard user, Input input)
	    {
            // The price is charged before the base class moves troops out of the loss list.
            user.Resources.Substract(_price);
	        base.PreEdit(user, input);
	    }

	    protected override void Edit(UserEditGuard user, Input input, Output output)
		{
			// When the server price differs, the difference is added back: a local 100 against a
			// server 80 adds 20.
			if (_price.NotEquals(output.Price))
				user.Resources.Add(_price.Substract(output.Price));

			base.Edit(user, input, output);
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			// Refunds the full cached price, then lets the base class reverse the troop and loss
			// changes.
			user.Resources.Add(_price);
			return base.Undo(user, input);
		}

		protected override List<TroopsLosses> GetLosses(UserReadGuard user)
		{ return user.Troops.Losses; }

		protected override void SetLosses(UserEditGuard user, List<TroopsLosses> losses)
		{ user.Troops.Losses = losses; }
	}

	/// <summary>
	/// No Validate override, so no price or balance check applies; only the FreeLosses list is
	/// used.
	/// </summary>
	public class BuyFreeResurrectionCmd : ResurrectionCmd
	{
		public BuyFreeResurrectionCmd(Troops.Troops troops) :
			base("BuyFreeResurrection", troops) { }

        protected override List<TroopsLosses> GetLosses(UserReadGuard user)
		{ return user.Troops.FreeLosses; }

		protected override void SetLosses(UserEditGuard user, List<TroopsLosses> losses)
		{ user.Troops.FreeLosses = losses; }
	}

	public abstract class ResurrectionCmd : HospitalCmd<ResurrectionCmd.Input, ResurrectionCmd.Output>
	{
		/// <summary>
		/// Copy of the loss list taken before PreEdit changes it; Undo writes it back.
		/// </summary>
		private List<TroopsLosses> _prevLosses;

		public class Input
		{
			[Json.JsonAttribute("t")]
			public Troops.Troops Troops;
			/// <summary>
			/// The constructor does not set this field, so it stays false.
			/// </summary>
			[Json.JsonAttribute("d")]
			public bool UseDiscount;
		}
		public class Output
		{
			[Json.JsonAttribute("p")]
			public Resources Price;
			[Json.JsonAttribute("t")]
			public Troops.Troops Troops;
			[Json.JsonAttribute("i")]
			public List<TroopsLosses> TroopsLosses;
			[Json.JsonAttribute("g")]
			public List<TournamentStatistics> TournamentUserPointsDiff;
		}

		protected ResurrectionCmd(string commandName, Troops.Troops troops)
		{
			EventCategory = EventCategory.Hospital;

			Init(commandName, new Input{ Troops = troops});
		}

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			var prevLosses = GetLosses(user);
			// The copy must be made before RemoveLosses works on the live list; otherwise Undo
			// would restore the already-reduced list.
			_prevLosses = Copy(prevLosses);

			RemoveLosses(user, prevLosses, input.Troops);
			user.Troops.AddTroops(input.Troops, AppModel.Settings.Features.HideTroopsToBunker);

			// The same list object, now reduced, is written back through the subclass's setter.
			SetLosses(user, prevLosses);

			user.Troops.OnLossesChanged.Enqueue();
		}

		protected override void Edit(UserEditGuard user, Input input, ResurrectionCmd.Output output)
		{
			// Replaces the optimistic local losses with the list the server computed.
			SetLosses(user, output.TroopsLosses);

			// When the server resurrected different troops, the optimistic troops are removed and
			// the server's troops added.
			if (!output.Troops.Equals(input.Troops))
			{
				user.Troops.RemoveTroops(input.Troops, AppModel.Settings.Features.HideTroopsToBunker);
				user.Troops.AddTroops(output.Troops, AppModel.Settings.Features.HideTroopsToBunker);
			}

			user.Troops.OnLossesChanged.Enqueue();
			user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);
			Notify(user, output.Troops);
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, ResurrectionCmd.Output output)
		{
			// Notifies using the requested troops, because the server's output is not applied on
			// this path.
			Notify(user, input.Troops);
		}

		protected override bool Undo(UserEditGuard user, Input input)
		{
			// Takes back the troops PreEdit added and restores the pre-purchase loss list; paid
			// resurrection refunds the price in its own override.
			user.Troops.RemoveTroops(input.Troops, AppModel.Settings.Features.HideTroopsToBunker);

			SetLosses(user, _prevLosses);
			user.Troops.OnLossesChanged.Enqueue();
			return false;
		}

		protected abstract List<TroopsLosses> GetLosses(UserReadGuard user);
		protected abstract void SetLosses(UserEditGuard user, List<TroopsLosses> losses);

		private void Notify(UserEditGuard user, Assets.Core.Model.Gameplay.Troops.Troops troops)
		{
            user.Notifications.HospitalTroopsResurrected();
		}
	}
}
