/*
 * Uses the same linking as the base class, but the master's position delta is taken and applied in
 * world space. Rotation and scale behave as in the base class.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class GameObjectWorldLinker : GameObjectLinker
    {
        protected override void SetPosition(Transform slave)
        {
            if (!slave || !Master)
                return;

            var newPosition = slave.position + Master.position - OldPosition;
            if ((Position & PositionMode.X) == 0) newPosition.x = slave.position.x;
            if ((Position & PositionMode.Y) == 0) newPosition.y = slave.position.y;
            if ((Position & PositionMode.Z) == 0) newPosition.z = slave.position.z;

            slave.position = newPosition;
        }

        /// <summary>
        /// The snapshot must hold the world position too, because SetPosition subtracts OldPosition
        /// from Master.position.
        /// </summary>
        protected override void SetOldValues()
        {
            if (!Master)
                return;

            OldPosition = Master.position;
            OldRotation = Master.eulerAngles;
            OldScale = Master.localScale;
        }

    }
}
