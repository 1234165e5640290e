/*
 * Resurrects troops lost in the tower massacre by giving the base resurrection command the
 * massacre loss list, and charges a price only while a TowerTroopsKilled tournament is found.
 * Validate sets the tournament flag and the price. PreEdit deducts that price before the base
 * edit. Edit refunds any gap between it and the price the base reports in its output. Undo adds
 * the full deducted price back.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Data;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands {
  
  public class BuyTowerMassacreTournamentResurrectionCmd : ResurrectionCmd {
    private Resources _price;
    private bool _hasMassacreTournament;
    
    public BuyTowerMassacreTournamentResurrectionCmd(Troops.Troops troops) : base("BuyTowerMassacreTournamentResurrection", troops) {
    }

    protected override void Validate(UserReadGuard user, ResurrectionCmd.Input input) {
      _hasMassacreTournament = user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerTroopsKilled, true) != null;
      if (_hasMassacreTournament) {
        _price = user.Shop.GetResurrectionPrice(input.Troops);
      }
      // With no tournament, _price is never fetched here, so the resource check is skipped.
      if(_price != null && !user.Resources.IsEnough(_price)) {
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to resurrect troops");
      }
    }

    protected override void PreEdit(UserEditGuard user, ResurrectionCmd.Input input) {
      if (_hasMassacreTournament) {
        user.Resources.Substract(_price);
      }
      base.PreEdit(user, input);
    }

    protected override void Edit(UserEditGuard user, ResurrectionCmd.Input input, ResurrectionCmd.Output output) {
      // The refund is _price minus output.Price: with 100 deducted up front and 80 reported, 20 is
      // added back.
      if (_hasMassacreTournament && _price != null && _price.NotEquals(output.Price)){
        user.Resources.Add(_price.Substract(output.Price));
      }
      base.Edit(user, input, output);
    }

    protected override bool Undo(UserEditGuard user, ResurrectionCmd.Input input) {
      if (_hasMassacreTournament) {
        user.Resources.Add(_price);
      }
      return base.Undo(user, input);
    }

    protected override List<TroopsLosses> GetLosses(UserReadGuard user) {
      return user.Troops.MassacreTroopsLosses;
    }

    protected override void SetLosses(UserEditGuard user, List<TroopsLosses> losses) {
      user.Troops.MassacreTroopsLosses = losses;
    }

  }
}
