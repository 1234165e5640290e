/*
 * Completes a construction by raising the level, clearing the start and finish times, and queuing
 * the finished and level-changed events. NEventBuildingFinished uses it as the base for level-ups.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventConstruction : NEvent
    {
        protected readonly INConstructible Obj;

        public NEventConstruction(INConstructible obj, DateTime finishTime) : base(finishTime)
        {
            Obj = obj;
        }

        protected override void PostProcess(UserEditGuard cx, DateTime fromTime)
        {
            Obj.ConstructionInfo.Level++;
            Obj.ConstructionInfo.ConstructionStartTime = null;
            Obj.ConstructionInfo.ConstructionFinishTime = null;

            Obj.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            Obj.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
        }
    }
}
