/*
 * Shows progress by placing Target and each entry of Targets at a point between From and To, in
 * world or local space, including in edit mode. Setting Value stores it and moves the transforms
 * at once.
 */
namespace Assets.Core.Views.Base.Common.UI
{
    using UnityEngine;

    [ExecuteInEditMode]
    public class PositionProgressBar : MonoBehaviour, IProgressBar
    {
        public Vector3 From;
        public Vector3 To;

        public Transform Target;
        public Transform[] Targets;
        public bool UseWorldSpace = true;
        private float _value;

        public float Value
        {
            get { return _value; }
            set
            {
                _value = value;
                Set(_value);
            }
        }

        private void Set(float val)
        {
            // Vector3.Lerp clamps to 0 to 1. From (0, 0, 0) to (10, 0, 0) at 0.25 gives (2.5, 0,
            // 0), and 1.5 gives (10, 0, 0).
            Vector3 nextPos = Vector3.Lerp(From, To, val);

            if (Target)
            {
                SetPosition(Target, nextPos);
            }

            if (Targets.Length == 0)
            {
                return;
            }

            // Null entries are skipped inside SetPosition.
            for (int i = 0; i < Targets.Length; i++)
            {
                SetPosition(Targets[i], nextPos);
            }
        }

        private void SetPosition(Transform target, Vector3 nextPos)
        {
            if (!target)
            {
                return;
            }

            if (UseWorldSpace)
            {
                target.position = nextPos;
            }
            else
            {
                target.localPosition = nextPos;
            }
        }
    }
}
