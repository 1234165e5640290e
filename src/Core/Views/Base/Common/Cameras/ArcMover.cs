
/*
 * Moves a point along an elliptical arc whose angle runs from 0 to π, with dragging, fading
 * momentum and a spring back. CutPart trims both ends to give MinAngle and MaxAngle, and
 * SpringPart narrows that range further to the spring limits. Drags are clamped to the outer
 * range. Ending up outside the inner range sets a spring target at the nearer inner limit. Each
 * frame, UpdateMomentumAndSpring gives the spring priority and cancels momentum. Otherwise it
 * applies decaying momentum as a drag, or else it just returns the position at the current angle.
 */
using UnityEngine;
namespace Assets.Core.Views.Base.Common.Cameras
{
    [System.Serializable]
    public class ArcMover
    {
        #region Fields
        public const float ArcMaxAngle = Mathf.PI;
        /// <summary>
        /// IsHorizontal and IsVertical are two opposite views of this single flag.
        /// </summary>
        private bool _isHorizontal = false;

        public float SpringStrength = 10;
        [Range(0f, 1f)]
        public float MomentumFade = 0.95f;
        /// <summary>
        /// Starting angle, clamped into the spring range whenever the limits are recalculated.
        /// </summary>
        [Range(0f, ArcMaxAngle)]
        public float StartAngle = Mathf.PI * 0.5f;
        [Range(0f, 1f)]
        public float CutPart = 0.25f;
        [Range(0f, 1f)]
        public float SpringPart = 0.25f;
        [Range(0f, 90f)]
        public float RotateAngle = 5f;

        #endregion
        #region Properties

        public Vector3 Center { get; set; }
        public Vector2 Size { get; set; }

        public float MinAngle { get; private set; }
        public float MaxAngle { get; private set; }
        public float MinAngleSpring { get; private set; }
        public float MaxAngleSpring { get; private set; }

        public float CurAngle { get; private set; }
        public float Momentum { get; set; }
        /// <summary>
        /// Holds the absolute angle the spring pulls toward; NaN means no spring is active.
        /// </summary>
        public float TargetAngleOffset { get; private set; }

        public bool IsVertical
        {
            get
            {
                return !_isHorizontal;
            }
            set
            {
                _isHorizontal = !value;
            }
        }
        public bool IsHorizontal
        {
            get
            {
                return _isHorizontal;
            }
            set
            {
                _isHorizontal = value;
            }
        }

        public bool IsSpring
        {
            get { return !float.IsNaN(TargetAngleOffset); }
        }

        public bool IsMomentum
        {
            get
            {
                // Momentum below 0.01 in magnitude counts as stopped.
                return Mathf.Abs(Momentum) >= 0.01f;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Field initializers run before this body, so the limits use the default field values.
        /// With the defaults, MinAngle ≈ 0.393, MaxAngle ≈ 2.749, MinAngleSpring ≈ 0.687,
        /// MaxAngleSpring ≈ 2.454, and StartAngle π/2 stays at about 1.571.
        /// </summary>
        public ArcMover(bool isHorizontal)
        {
            IsHorizontal = isHorizontal;

            MinAngle = ArcMaxAngle * (CutPart * 0.5f);
            MaxAngle = ArcMaxAngle - MinAngle;
            MinAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, SpringPart * 0.5f);
            MaxAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, 1f - SpringPart * 0.5f);

            CurAngle = Mathf.Clamp(StartAngle, MinAngleSpring, MaxAngleSpring);
            Momentum = 0f;
            TargetAngleOffset = float.NaN;
        }

        /// <summary>
        /// Call after changing CutPart, SpringPart or StartAngle. It also moves CurAngle back to
        /// the clamped StartAngle, discarding the current drag position.
        /// </summary>
        public void UpdateProperties()
        {
            MinAngle = ArcMaxAngle * (CutPart * 0.5f);
            MaxAngle = ArcMaxAngle - MinAngle;
            MinAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, SpringPart * 0.5f);
            MaxAngleSpring = Mathf.Lerp(MinAngle, MaxAngle, 1f - SpringPart * 0.5f);

            CurAngle = Mathf.Clamp(StartAngle, MinAngleSpring, MaxAngleSpring);
        }

        /// <summary>
        /// Draws cubes at the centre and at the arc midpoint. It then draws the arc in 1° segments,
        /// red where it lies outside the spring limits and green inside.
        /// </summary>
        public void DrawArcGizmos()
        {
            var halfSize = 0.5f * Size;

            Vector3 offset = GetPosition(Vector3.zero, halfSize, Mathf.Lerp(MinAngle, MaxAngle, 0.5f));
            Gizmos.DrawCube(Center, Vector3.one * 0.3f);
            Gizmos.DrawCube(Center + offset, Vector3.one * 0.3f);

            const float AngleStep = Mathf.PI / 180f;
            for (float curAngle = MinAngle; curAngle < MaxAngle; curAngle += AngleStep)
            {
                float nextAngle = curAngle + AngleStep;
                var curOffset = GetPosition(Vector3.zero, halfSize, curAngle);
                var nextOffset = GetPosition(Vector3.zero, halfSize, nextAngle);

                if (curAngle < MinAngleSpring || curAngle > MaxAngleSpring)
                {
                    Gizmos.color = Color.red;
                }
                else
                {
                    Gizmos.color = Color.green;
                }
                Gizmos.DrawLine(Center + curOffset, Center + nextOffset);
            }
        }

        /// <summary>
        /// Update spring/momentum and calculate new position
        /// </summary>
        public Vector3 UpdateMomentumAndSpring(Vector3 position, float delta)
        {
            // While a spring target exists, momentum is discarded so the two cannot fight.
            if (IsSpring)
            {
                Momentum = 0f;
                return Spring(position, Size * 0.5f);
            }
            if (IsMomentum)
            {
                // Momentum shrinks by the fraction MomentumFade × delta. Example: 10 with fade
                // 0.95 and delta 0.02 becomes 9.81, and is then applied as a drag offset.
                Momentum -= Momentum * MomentumFade * delta;
                return CalculateMove(position, Momentum);
            }
            return GetPosition(position, Size * 0.5f, CurAngle);
        }
        public void StopSpring()
        {
            TargetAngleOffset = float.NaN;
        }

        /// <summary>
        /// Make the spring calculation, interpolating current angle with specified one
        /// </summary>
        private Vector3 Spring(Vector3 position, Vector3 tang)
        {
            // Uses Time.deltaTime rather than the delta passed to UpdateMomentumAndSpring.
            CurAngle = SpringLerp(CurAngle, TargetAngleOffset, SpringStrength, Time.deltaTime);

            // Within 0.001 rad the angle snaps to the target and the spring ends.
            if (Mathf.Abs(TargetAngleOffset - CurAngle) < 0.001f)
            {
                CurAngle = TargetAngleOffset;
                TargetAngleOffset = float.NaN;
            }

            return GetPosition(position, tang, CurAngle);
        }

        /// <summary>
        /// Get angle-based position
        /// </summary>
        public Vector3 GetPosition(Vector3 curPosition, Vector2 tang, float angle)
        {
            // Sine feeds x and cosine feeds the other arc axis. Example: angle π/2 gives x =
            // tang.x and 0 on that axis. In horizontal mode it goes into z and y is kept from
            // curPosition; in vertical mode it goes into y and z is kept. Center is not added.
            float x = tang.x * Mathf.Sin(angle);
            float vert = tang.y * Mathf.Cos(angle);

            var position = new Vector3(
                x,
                IsHorizontal ? curPosition.y : vert,
                IsHorizontal ? vert : curPosition.z
                );

            return position;
        }

        #endregion

        #region Private
        /// <summary>
        /// Расчитать смещение угла
        /// </summary>
        private static float GetAngleOffsetPart(float angle, float minAngle, float maxAngle, Vector2 size)
        {
            // Converts a drag distance into an angle in proportion to size.y, capped at maxAngle
            // because Lerp clamps its factor. Example: drag 50, size.y 200 and maxAngle 2.749 give
            // 0.687 rad.
            float offset = Mathf.Sign(angle) * Mathf.Lerp(0, maxAngle, Mathf.Abs(angle / size.y));

            return offset;
        }

        /// <summary>
        /// Расчитать новый угол
        /// </summary>
        private float CalculateAngle(float curAngle, float offset, Vector2 size)
        {
            var angleOffset = GetAngleOffsetPart(offset, MinAngle, MaxAngle, size);
            // Movement is limited to the outer range; only the spring brings it back inside the
            // inner range.
            return Mathf.Clamp(curAngle + angleOffset, MinAngle, MaxAngle);
        }

        /// <summary>
        /// Calculate new position
        /// </summary>
        public Vector3 CalculateMove(Vector3 position, float offset)
        {
            CurAngle = CalculateAngle(CurAngle, offset, Size);

            // apply the spring
            if (CurAngle < MinAngleSpring)
            {
                TargetAngleOffset = MinAngleSpring;
            }
            else if (CurAngle > MaxAngleSpring)
            {
                TargetAngleOffset = MaxAngleSpring;
            }

            Vector2 tang = 0.5f * Size;

            return GetPosition(position, tang, CurAngle);
        }

        public static float SpringLerp(float from, float to, float strength, float deltaTime)
        {
            // Caps a long frame at one second, then steps in 1 ms slices, each moving 0.001 ×
            // strength of the remaining gap. Example: 0.016 s at strength 10 gives 16 steps of
            // 0.01, closing about 15% of the gap. Under 0.5 ms the count rounds to zero and
            // nothing moves.
            if (deltaTime > 1)
            {
                deltaTime = 1;
            }

            int iterations = Mathf.RoundToInt(deltaTime * 1000f);
            deltaTime = 0.001f * strength;

            for (int i = 0; i < iterations; ++i)
            {
                from = Mathf.Lerp(from, to, deltaTime);
            }

            return from;
        }

        #endregion
    }
}
