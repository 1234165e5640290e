/*
 * Boosts every queued troops order of one troops group at once, using the group id as the boost
 * object id. Validate applies the same rules as the single-order boost: an hourly money floor and,
 * when no black-market item id is given, a resource check. The orders are changed in Edit, and the
 * user is normalized after each order, so later orders see the state that earlier ones produced.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class BuyTroopsQueueBoostCmd : BuyBoostCmd
  {
    private readonly TroopsGroupId _troopsGroupId;

    public BuyTroopsQueueBoostCmd(TroopsGroupId troopsGroupId, int? blackMarketItemId = null) :
      base(blackMarketItemId)
    {
      _troopsGroupId = troopsGroupId;
    }

    protected override void FillInput(UserReadGuard user, Input input)
    {
      input.ObjectId = (long)_troopsGroupId;
      input.TypeId = BoostTypeId.InstantTroopsQueue;
    }

    protected override void Validate(UserReadGuard user, Input input)
    {
      base.Validate(user, input);
      
      var currentResources = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
      currentResources.RealPerHour.Add(NEventBase.CalculateTroopsResources(user));
      if (StaticData.Current.MinimalMoneyBalance != 0 && currentResources.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
      {
        throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");
      }
      
      if(input.BlackMarketItemId == null)
        if (!user.Resources.IsEnough(input.Price))
        {
          throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }
    }
    
    protected override void Edit(UserEditGuard user, Input input, Output output)
    {
      if(input.ObjectId == null)
        throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
      
      var factory = user.Troops.Factory;
      var orders = factory.GetOrders((TroopsGroupId)input.ObjectId.Value);

      // An empty group skips the boost logic but still reaches base.Edit.
      if (orders.Length > 0)
      {
        if (Item == null)
        {
          // Each order is finished at the normalization time and normalized at once, before the
          // next order is touched.
          foreach (var troopsOrder in orders)
          {
            troopsOrder.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            troopsOrder.ConstructionInfo.InstantFinish = true;
            troopsOrder.FinishAll = true;
            Normalizer.Normalize(user, user.Normalization.Time);
          }
        }
        else
        {
          TimeSpan boostTime = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
          // The boost is chained: whatever BoostTime normalization leaves on an order becomes the
          // boost for the next order, and null stops the loop. If 600 s go in and 200 s remain
          // after the first order is normalized, the second order starts with 200 s.
          foreach (var troopsOrder in orders)
          {
            troopsOrder.BoostTime = boostTime;
            troopsOrder.BoostNormalizationTime = user.Normalization.Time;
            Normalizer.Normalize(user, user.Normalization.Time);
            if (troopsOrder.BoostTime == null)
              break;
            boostTime = troopsOrder.BoostTime.Value;
          }
        }
      }

      base.Edit(user, input, output);
    }
  }
}
