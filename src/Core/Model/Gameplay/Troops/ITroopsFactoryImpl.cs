/*
 * Contract for a troops order queue in which two operations have undo partners: ClaimOrder pairs
 * with UndoClaimOrder, and StartNextOrder with UndoStartNextOrder, each undo taking the
 * TroopsOrder its partner returned. AddOrder returns an extra result through its out flag.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using System;

namespace Assets.Core.Model.Gameplay.Troops
{
    public interface ITroopsFactoryImpl
    {
        void AddOrder(SceneObjectType sot, long count, DateTime time, out bool orderStarted);
        void RemoveOrder(SceneObjectType sot, long count);
        TroopsOrder ClaimOrder(long orderId);
        void UndoClaimOrder(TroopsOrder order);
        TroopsOrder StartNextOrder(TroopsGroupId groupId);
        void UndoStartNextOrder(TroopsOrder order);
    }
}
