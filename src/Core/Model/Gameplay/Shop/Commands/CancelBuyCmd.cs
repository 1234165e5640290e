/*
 * Cancels a building or technology that is still under construction and refunds part of its price.
 * The constructor captures the type and id into Input. Validate allows only objects with building
 * or technology info that permit cancelling, are in progress, and started less than a minute ago
 * by server time. PreEdit clears the construction times, reverses a first-level placement, and
 * credits a local estimate of resources, construction blocks and black-market pack items; Edit
 * then corrects resources and blocks to the server's figures. Undo restores the saved times and
 * placement and takes the local estimate back.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using JsonProperty = Json.JsonAttribute;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
  public class CancelBuyCmd : UserEditCmd<CancelBuyCmd.Input, CancelBuyCmd.Output>
  {
    private UserRef<SceneObject> _sceneObjectRef;

    /// <summary>
    /// Refund estimates made in PreEdit; Edit compares them with the server's Output, and Undo
    /// withdraws them.
    /// </summary>
    private Resources _compensation;
    private int _constructionBlockCompensation;
    private Dictionary<int, int> _packItemsCompensation;

    /// <summary>
    /// Construction times saved before PreEdit clears them, so that Undo can restore them.
    /// </summary>
    private DateTime? _startTime;
    private DateTime? _finishTime;

    public CancelBuyCmd(UserRef<SceneObject> sceneObjectRef)
    {
      EventCategory = EventCategory.Shop;

      _sceneObjectRef = sceneObjectRef;
      // Input is built once, in the constructor, from the object as it is at that moment; the
      // reference is kept for the later steps.
      using (var user = AppModel.ReadUser())
      {
        var sceneObject = _sceneObjectRef.Get(user);
        Init("CancelBuy", new Input
        {
          TypeId = sceneObject.TypeId,
          ObjectId = sceneObject.Id
        });
      }
    }

    public class Input
    {
      [JsonProperty("t")]
      public int TypeId;

      [JsonProperty("i")]
      public long ObjectId;
    }

    public class Output
    {
      [JsonProperty("c")]
      public Resources Compensation;

      [JsonProperty("b")]
      public int ConstructionBlocks;
    }

    protected override void Validate(UserReadGuard user, Input input)
    {
      var sceneObject = _sceneObjectRef.Get(user);

      if (sceneObject == null)
        throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object not found");

      var sceneObjectType = sceneObject.Type;

      if (sceneObjectType == null)
        throw new ClientLogicException(ErrorCode.Generic_ObjectTypeNotFound, "Object type not found");

      if (sceneObjectType.BuildingInfo == null && sceneObjectType.TechnologyInfo == null)
        throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Invalid object type");

      if (null != sceneObjectType.BuildingInfo && sceneObjectType.BuildingInfo.CancelIsNotAllowed)
        throw new ClientLogicException(ErrorCode.Cancel_CancelIsNotAllowed, "Cancel is not allowed");

      if(!sceneObject.InProgress)
        throw new ClientLogicException(ErrorCode.Cancel_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");

      // Minutes since construction started, by server clock. A start 30 seconds ago gives 0.5 and
      // passes; 60 seconds gives 1.0 and is refused.
      var timeDiff = (AppModel.ServerTime.UtcNow - sceneObject.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;

      if(timeDiff >= 1.0)
        throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancellation period is over");
    }

    protected override void PreEdit(UserEditGuard user, Input input)
    {
      var sceneObject = _sceneObjectRef.Get(user);
      _startTime = sceneObject.ConstructionInfo.ConstructionStartTime;
      _finishTime = sceneObject.ConstructionInfo.ConstructionFinishTime;

      sceneObject.ConstructionInfo.ConstructionStartTime = null;
      sceneObject.ConstructionInfo.ConstructionFinishTime = null;
      sceneObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

      // Level 0 means the object is being built for the first time. A new building is removed from
      // the sector, and a technology has all PartsCount parts of its drawing added, for example
      // parts 0 to 3 for a count of 4.
      if (sceneObject.Level == 0)
      {
        if (sceneObject.Type.BuildingInfo != null)
        {
          user.Sector.RemoveSceneObject(sceneObject);
        }
        else
        {
          var drawingType = StaticData.GetDrawingForTechnology(sceneObject.TypeId);
          if (drawingType != null)
          {
            for (int i = 0; i < drawingType.DrawingInfo.PartsCount; i++)
            {
              user.Drawings.AddDrawingPart(new Technologies.DrawingPart { Part = i, TypeId = drawingType.Id });
            }
          }
        }
      }

      if (sceneObject.Type.TechnologyInfo != null)
      {
        user.Technologies.OnChanged.Enqueue(sceneObject);
      }

      // The refund is priced at the level being built (Level + 1). Resources are scaled by 0.8, so
      // a price of 1000 refunds 800; construction blocks and pack items are not scaled.
      _compensation = user.Shop.GetPrice(sceneObject.Type, sceneObject.Level + 1, true);
      _compensation.Scale(0.8);
      _constructionBlockCompensation = user.Shop.GetConstructionBlockPrice(sceneObject.Type, sceneObject.Level + 1);
      _packItemsCompensation = user.Shop.GetBlackMarketPacksPrice(sceneObject.Type, sceneObject.Level + 1);
      user.Resources.Add(_compensation);
      user.Invitation.ConstructionBlocks += _constructionBlockCompensation;
      user.BlackMarket.AddPackItems(_packItemsCompensation);

      user.Workers.Update();

      user.Buying.Update(true, true);
    }

    protected override void Edit(UserEditGuard user, Input input, Output output)
    {
      // Only the difference is applied: a local estimate of 800 against a server figure of 820
      // adds 20 more. Pack items are not reconciled here.
      if (_compensation.NotEquals(output.Compensation))
      {
        user.Resources.Add(output.Compensation.Substract(_compensation));
      }

      if (_constructionBlockCompensation != output.ConstructionBlocks)
      {
        user.Invitation.ConstructionBlocks += output.ConstructionBlocks - _constructionBlockCompensation;
      }

      var sceneObject = _sceneObjectRef.Get(user);
      
      // Alliance help and scheduled local notifications for this object are cancelled once the
      // server has answered; the id is cast to int for the notification calls.
      user.Alliance.Help.ObjectBuyCanceled(sceneObject.Id, sceneObject.Level);
      if (sceneObject.IsBuilding)
        AppModel.LocalNotifications.CancelBuilding((int)sceneObject.Id);
      if (sceneObject.IsTechnology)
        AppModel.LocalNotifications.CancelResearch((int)sceneObject.Id);
    }

    protected override bool Undo(UserEditGuard user, Input input)
    {
      var sceneObject = _sceneObjectRef.Get(user);

      // Reverses PreEdit: the times are restored, construction-started is raised, a first-level
      // building is placed again or its drawing parts are removed, and each local refund is
      // withdrawn.
      sceneObject.ConstructionInfo.ConstructionStartTime = _startTime;
      sceneObject.ConstructionInfo.ConstructionFinishTime = _finishTime;

      sceneObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
      if (sceneObject.Level == 0)
      {
        if (sceneObject.Type.BuildingInfo != null)
        {
          user.Sector.PlaceObject(sceneObject);
        }
        else
        {
          var drawingType = StaticData.GetDrawingForTechnology(sceneObject.TypeId);
          if (drawingType != null)
          {
            for (int i = 0; i < drawingType.DrawingInfo.PartsCount; i++)
            {
              user.Drawings.RemoveDrawingPart(new Technologies.DrawingPart { Part = i, TypeId = drawingType.Id });
            }
          }
        }
      }

      user.Resources.Substract(_compensation);
      user.Invitation.ConstructionBlocks -= _constructionBlockCompensation;
      user.BlackMarket.TryRemovePackItems(_packItemsCompensation);
      user.Workers.Update();
      user.Buying.Update(true, true);

      return false;
    }
  }
}
