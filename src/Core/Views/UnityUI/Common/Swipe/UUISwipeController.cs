/*
 * Detects a swipe from a drag. OnBeginDrag stamps the start time and zeroes the running distance.
 * OnDrag adds each pointer delta along the chosen axis and recomputes Direction from the sign of
 * the total. OnEndDrag then asks CanSwipe whether the drag qualifies before calling OnSwiped.
 * Subclasses hook Unity's lifecycle through the virtual Impl methods and can change the threshold
 * by overriding GetMinDistanceForSwipe.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Swipe
{
    public class UUISwipeController : MonoBehaviour, IDragReceiver
    {
        public enum Directions { Up, Down, Left, Right }
        public delegate void SwipeDelegate(Directions direction);
        public Movements Movement;
        /// <summary>
        /// Seconds allowed between drag start and release for the quick-swipe test in CanSwipe.
        /// </summary>
        public float MinTimeResponseValue = 0.3f;
        public float MinDistanceForSwipe = 100f;

        [Range(0f, 1f)]
        public float SwipeDistanceCoefficient = 0.25f; 
        
        private float _swipeTime;
        private float _distance;
        public event SwipeDelegate Swiped;

        /// <summary>
        /// Set only by OnDrag, so it reflects the net drag so far, not the last delta.
        /// </summary>
        protected Directions Direction { get; private set; }

        protected void OnEnable()
        {
            EnableImpl();
        }

        protected void Start()
        {
            StartImpl();
        }

        protected void OnDisable()
        {
            DisableImpl();
        }

        protected virtual void EnableImpl()
        {
        }

        protected virtual void StartImpl()
        {
        }

        protected virtual void DisableImpl()
        {
        }

        protected virtual void OnSwiped(Directions direction)
        {
            // Clearing the distance means a later end of drag with no new movement starts from
            // zero.
            _distance = 0;
            RaiseSwiped(Direction);
        }

        protected void RaiseSwiped(Directions direction)
        {
            if (Swiped != null)
                Swiped(direction);
        }

        protected bool CanSwipe()
        {
            var distanceCoef = System.Math.Abs(_distance);
            
            var correctDir = Movement == Movements.Horizontal
                ? Direction == Directions.Right || Direction == Directions.Left
                : Direction == Directions.Up || Direction == Directions.Down;

            return correctDir && Time.time - _swipeTime <= MinTimeResponseValue &&
                distanceCoef > GetMinDistanceForSwipe() || distanceCoef > GetMinDistanceForSwipe();
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            _swipeTime = Time.time;
            _distance = 0;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (CanSwipe())
                OnSwiped(Direction);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // This is a running total: dragging +30 then -50 gives -20, so Direction ends as Left,
            // or Down for vertical movement.
            _distance += (Movement == Movements.Horizontal ? eventData.delta.x : eventData.delta.y);
            Direction = Movement == Movements.Horizontal 
                ? (_distance > 0 ? Directions.Right : Directions.Left) 
                : (_distance > 0 ? Directions.Up : Directions.Down);
        }

        protected virtual float GetMinDistanceForSwipe()
        {
            return MinDistanceForSwipe;
        }
    }
}
