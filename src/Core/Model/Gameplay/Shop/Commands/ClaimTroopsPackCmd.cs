/*
 * Claims a troops order and, on the client, starts the next order of the same troops group, then
 * checks that the server started the same one. PreEdit stores both orders in fields that Edit and
 * Undo rely on, so those steps need PreEdit to have run first on the same instance.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  /// <summary>
  /// Claims troops production pack and starts production of next pack
  /// </summary>
  public class ClaimTroopsPackCmd : UserEditCmd<ClaimTroopsPackCmd.Input, ClaimTroopsPackCmd.Output>
  {
    private TroopsOrder _claimedOrder;
    private TroopsOrder _startedOrder;

    public ClaimTroopsPackCmd(UserRef<TroopsOrder> orderRef)
    {
      long orderId;
      // Only the order id goes into Input; the reference itself is not kept.
      using (var user = AppModel.ReadUserOrUseCurrent())
      {
        var order = orderRef.Get(user);
        orderId = order.Id;
      }

      Init("ClaimTroopsPack", new Input
      {
        TroopsOrderId = orderId
      });
    }

    public class Input
    {
      [JsonProperty("i")]
      public long TroopsOrderId;
    }

    public class Output
    {
      [JsonProperty("o")]
      public TroopsOrder NextStartedOrder;
    }

    protected override void PreEdit(UserEditGuard user, Input input)
    {
      _claimedOrder = user.Troops.Factory.ClaimOrder(input.TroopsOrderId);

      // The group comes from the static type of the claimed order, so the next order is taken from
      // that group's queue.
      var group = StaticData.GetObjectType(_claimedOrder.TypeId).TroopsInfo.GroupId;
      _startedOrder = user.Troops.Factory.StartNextOrder(group);
    }

    protected override void Edit(UserEditGuard user, Input input, Output output)
    {
      // next order could be absent, that is OK for empty units construction queue
      if (_startedOrder != null)
      {
        // A mismatched id aborts with an exception; a match copies the server's version onto the
        // local order.
        if (_startedOrder.Id != output.NextStartedOrder.Id)
          throw new ClientLogicException("Server started not the same order as client");
        _startedOrder.Update(user, output.NextStartedOrder);
      }
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      user.Troops.Factory.UndoClaimOrder(_claimedOrder);

      if (_startedOrder != null)
        user.Troops.Factory.UndoStartNextOrder(_startedOrder);

      return false;
    }
  }
}
