/*
 * Holds an ordered list of GameObjects whose positions form a polyline route, which RouteFollower
 * reads segment by segment. Start replaces a null list with an empty one. Gizmos draw magenta
 * lines between consecutive points and a sphere of radius 10 at each point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector
{
    public class PointsRoute : MonoBehaviour
    {
        public List<GameObject> Points = new List<GameObject>();

        protected void Start()
        {
            if (Points == null)
            {
                Points = new List<GameObject>();
            }
        }
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. Here it only fills
        /// the list when the list is empty, so a hand-built route is kept.
        /// </summary>
        public void Reset()
        {
            if (Points == null)
            {
                Points = new List<GameObject>();
            }
            if (Points.Count == 0)
            {
                // Enumerating a Transform yields only its direct children, in hierarchy order, so
                // deeper descendants are not included.
                Points = transform.Cast<Transform>().Select(o=>o.gameObject).ToList();
            }
        }
        protected void OnDrawGizmos()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                var point = Points[i];
                if (i + 1 < Points.Count)
                {
                    var nextPoint = Points[i + 1];
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawLine(point.transform.position, nextPoint.transform.position);
                }
                Gizmos.DrawSphere(point.transform.position, 10f);
            }
        }
    }
}
