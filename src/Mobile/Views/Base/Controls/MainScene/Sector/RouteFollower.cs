/*
 * Each frame, and in edit mode too, moves Follower onto Route at the point nearest Target. For
 * every consecutive pair of route points it takes the point MathHelper.GetHeightPoint returns and
 * keeps the candidate closest to Target. Start and Reset call virtual hooks whose default sets
 * Follower to this GameObject; an override that skips the base call also skips that default.
 * NearestPoint caches the last result for the gizmos.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    [ExecuteInEditMode]
    public class RouteFollower : MonoBehaviour
    {
        public GameObject Target;
        public PointsRoute Route;
        public GameObject Follower;

        protected Vector3? NearestPoint;

        protected void Start()
        {
            OnStart();
        }
        protected void Reset()
        {
            OnReset();
        }

        protected virtual void OnStart()
        {
            if (Follower == null)
            {
                Follower = gameObject;
            }
        }
        protected virtual void OnReset()
        {
            if (Follower == null)
            {
                Follower = gameObject;
            }
        }

        protected void Update()
        {
            if (Route == null || Target == null)
            {
                return;
            }

            // NearestPoint is stored even when Follower is null, so the gizmos can still show it.
            NearestPoint = GetNearestPoint();
            if (NearestPoint.HasValue && Follower != null)
            {
                Follower.transform.position = NearestPoint.Value;
            }
        }
        /// <summary>
        /// Returns null for an empty route. With a single point the loop never runs, so it also
        /// returns null and Follower stays where it is.
        /// </summary>
        private Vector3? GetNearestPoint()
        {
            if (Route.Points == null || Route.Points.Count == 0)
            {
                return null;
            }
            Vector3 targetPosition = Target.transform.position;
            Vector3? nearestPoint = null;
            // There is one candidate per segment. For example, 3 points give segments 0–1 and 1–2,
            // so two candidates.
            for (int i = 0; i < Route.Points.Count - 1; i++)
            {
                var currentHeightPoint = MathHelper.GetHeightPoint(targetPosition, Route.Points[i].transform.position, Route.Points[i + 1].transform.position);
                // The comparison is strict, so on a tie the candidate from the earlier segment is
                // kept.
                if (!nearestPoint.HasValue || Vector3.Distance(targetPosition, nearestPoint.Value) > Vector3.Distance(targetPosition, currentHeightPoint))
                {
                    nearestPoint = currentHeightPoint;
                }
            }
            return nearestPoint;
        }
        /// <summary>
        /// Nothing is drawn until Update has produced a point.
        /// </summary>
        protected void OnDrawGizmos()
        {
            if (!NearestPoint.HasValue)
            {
                return;
            }
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(Target.transform.position, Follower.transform.position);
            Gizmos.DrawCube(NearestPoint.Value, new Vector3(10, 10, 10));
            Gizmos.DrawWireCube(Target.transform.position, new Vector3(10, 10, 10));
        }
    }
}
