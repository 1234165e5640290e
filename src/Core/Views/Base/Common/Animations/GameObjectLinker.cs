/*
 * Makes slave transforms follow the frame-to-frame motion of a master transform on selected axes.
 * OnEnable snapshots the master's local position, world euler angles and local scale, and
 * subscribes one handler per active mode to a private event. Each Update applies the change since
 * the snapshot to every live slave, then takes a new snapshot. Position and rotation changes are
 * added, while scale changes are multiplied. Slaves keep their own offsets; only the master's
 * delta is passed on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public class GameObjectLinker : MonoBehaviour
    {
        private const float Tolerance = 0.000001f;

        [Flags]
        public enum PositionMode
        {
            None = 0,
            /// <summary>
            /// One flag per axis: X is 1, Y is 2 and Z is 4, so All is 7 and XY is 3. The handlers
            /// test each bit separately.
            /// </summary>
            All = X | Y | Z,
            X   = 1,
            Y   = 2,
            Z   = 4,
            XY  = X | Y,
            XZ  = X | Z,
            YZ  = Y | Z
        }

        protected Vector3 OldPosition = Vector3.zero;
        protected Vector3 OldRotation = Vector3.zero;
        protected Vector3 OldScale = Vector3.zero;

        /// <summary>
        /// The attribute names OnEnable as its edit callback, which rebuilds the handlers and the
        /// snapshot after inspector changes.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "OnEnable")]
        public Transform Master;
        
        [ObservableProperty(EditedCallbackName = "OnEnable")]
        public PositionMode Position;

        [ObservableProperty(EditedCallbackName = "OnEnable")]
        public PositionMode Rotation;

        [ObservableProperty(EditedCallbackName = "OnEnable")]
        public PositionMode Scale;

        [ObservableProperty(EditedCallbackName = "OnEnable")]
        public List<Transform> Slaves;

        private event Action<Transform> SetTransformAction;

        public void OnEnable()
        {
            // Clearing first keeps each handler subscribed at most once, so repeated OnEnable
            // calls do not apply a delta twice per frame.
            ClearAction();

            if (Master == null
                || Slaves == null
                || (Position == PositionMode.None && Rotation == PositionMode.None && Scale == PositionMode.None))
            {
                return;
            }

            // A fresh snapshot means master motion made while disabled is not passed on.
            SetOldValues();

            SetAction();
        }

        private void SetAction()
        {
            if (Position != PositionMode.None)
            {
                SetTransformAction += SetPosition;
            }

            if (Rotation != PositionMode.None)
            {
                SetTransformAction += SetRotation;
            }

            if (Scale != PositionMode.None)
            {
                SetTransformAction += SetScale;
            }
        }

        private void ClearAction()
        {
            if (SetTransformAction != null)
            {
                SetTransformAction -= (SetPosition);
                SetTransformAction -= (SetRotation);
                SetTransformAction -= (SetScale);
            }
        }

        public void Update()
        {
            if (SetTransformAction == null)
                return;

            // The Unity bool check skips null or destroyed slaves.
            foreach (var slave in Slaves.Where(slave => slave))
            {
                SetTransformAction(slave);
            }

            // The snapshot is taken after all slaves are updated, so each slave receives the same
            // delta.
            SetOldValues();
        }

        protected virtual void SetOldValues()
        {
            if (!Master)
                return;

            OldPosition = Master.localPosition;
            OldRotation = Master.eulerAngles;
            OldScale = Master.localScale;
        }

        protected virtual void SetPosition(Transform slave)
        {
            // Master x going from 2 to 3 moves a slave at x 5 to 6. Axes not set in Position keep
            // the slave's own value.
            var newPosition = slave.localPosition + Master.localPosition - OldPosition;
            if ((Position & PositionMode.X) == 0) newPosition.x = slave.localPosition.x;
            if ((Position & PositionMode.Y) == 0) newPosition.y = slave.localPosition.y;
            if ((Position & PositionMode.Z) == 0) newPosition.z = slave.localPosition.z;

            slave.localPosition = newPosition;
        }

        private void SetRotation(Transform slave)
        {
            // Euler angles run from 0 to 360, so a master passing from 359 to 1 gives a delta of
            // -358. That leaves the slave at the same orientation as a delta of +2 would.
            var newRotation = slave.eulerAngles + Master.eulerAngles - OldRotation;
            if ((Rotation & PositionMode.X) == 0) newRotation.x = slave.eulerAngles.x;
            if ((Rotation & PositionMode.Y) == 0) newRotation.y = slave.eulerAngles.y;
            if ((Rotation & PositionMode.Z) == 0) newRotation.z = slave.eulerAngles.z;

            slave.eulerAngles = newRotation;
        }

        private void SetScale(Transform slave)
        {
            // Scale follows the master's ratio: a master going from 2 to 3 turns a slave scale of
            // 4 into 6. An old scale within Tolerance of zero gives a factor of 1 instead of
            // dividing.
            var x = slave.localScale.x * (Math.Abs(OldScale.x) < Tolerance ? 1 : Master.localScale.x/OldScale.x);
            var y = slave.localScale.y * (Math.Abs(OldScale.y) < Tolerance ? 1 : Master.localScale.y/OldScale.y);
            var z = slave.localScale.z * (Math.Abs(OldScale.z) < Tolerance ? 1 : Master.localScale.z/OldScale.z);

            var newScale = new Vector3(x, y, z);
            if ((Scale & PositionMode.X) == 0) newScale.x = slave.localScale.x;
            if ((Scale & PositionMode.Y) == 0) newScale.y = slave.localScale.y;
            if ((Scale & PositionMode.Z) == 0) newScale.z = slave.localScale.z;

            slave.localScale = newScale;
        }
    }
}
