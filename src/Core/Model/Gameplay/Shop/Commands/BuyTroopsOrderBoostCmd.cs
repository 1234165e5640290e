/*
 * Buys a boost for one troops order. The order is looked up through the stored reference, then
 * checked against an hourly money floor and the price. It is changed locally in PreEdit and put
 * back in Undo. When the base command's Item is null, the order is finished instantly; otherwise
 * it gets a timed boost of Item.BoostData.TimeSeconds. PreEdit saves the overwritten finish time
 * in a field that Undo reads, so Undo restores it correctly only after PreEdit has run on the same
 * instance.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class BuyTroopsOrderBoostCmd : BuyBoostCmd
  {
    /// <summary>
    /// Finish time that the instant path of PreEdit overwrites; Undo writes it back. It keeps its
    /// default value when the timed path ran.
    /// </summary>
    private DateTime _prevFinishTime;
    private UserRef<TroopsOrder> _orderRef;

    public BuyTroopsOrderBoostCmd(UserRef<TroopsOrder> orderRef, int? blackMarketItemId = null) :
      base(blackMarketItemId)
    {
      _orderRef = orderRef;
    }

    protected override void FillInput(UserReadGuard user, Input input)
    {
      var order = _orderRef.Get(user);
      input.ObjectId = order.Id;
      input.TypeId = BoostTypeId.InstantTroopsOrder;
    }
    
    protected override void Validate(UserReadGuard user, Input input)
    {
      base.Validate(user, input);
      
      // Hourly money is the sector's real rate plus the troops' rate, and a floor of 0 turns the
      // check off. With a floor of -100 and a combined rate of -150 per hour, -150 <= -100, so the
      // boost is refused.
      var currentResources = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
      currentResources.RealPerHour.Add(NEventBase.CalculateTroopsResources(user));
      if (StaticData.Current.MinimalMoneyBalance != 0 && currentResources.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
      {
        throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");
      }
      
      // Resources are checked only when the input carries no black-market item id.
      if(input.BlackMarketItemId == null)
        if (!user.Resources.IsEnough(input.Price))
        {
          throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }
    }

    protected override void PreEdit(UserEditGuard user, Input input)
    {
      if(input.ObjectId == null)
        throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
      
      var factory = user.Troops.Factory;
      var order = factory.GetOrder(input.ObjectId.Value);

      if (order != null)
      {
        if (Item == null)
        {
          _prevFinishTime = order.ConstructionInfo.ConstructionFinishTime.Value;

          order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
          order.ConstructionInfo.InstantFinish = true;
          order.FinishAll = true;
        }
        else
        {
          order.BoostTime = TimeSpan.FromSeconds(Item.BoostData.TimeSeconds);
          order.BoostNormalizationTime = user.Normalization.Time;
        }
      }

      base.PreEdit(user, input);
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      if(input.ObjectId == null)
        throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
      
      var factory = user.Troops.Factory;
      var order = factory.GetOrder(input.ObjectId.Value);

      if (order != null)
      {
        if (Item == null)
        {
          order.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
          order.ConstructionInfo.InstantFinish = false;
          order.FinishAll = false;
        }
        else
        {
          order.BoostTime = null;
          order.BoostNormalizationTime = null;
        }
      }

      return base.Undo(user, input);
    }
  }
}
