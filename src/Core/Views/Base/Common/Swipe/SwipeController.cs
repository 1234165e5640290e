using UnityEngine;

namespace Assets.Core.Views.Base.Common.Swipe
{
    /// <summary>
    /// Turns the drags between a press and its release into one of four directions and raises
    /// Swiped when the drag on the Movement axis passed MinDistanceResponseValue. Receives the
    /// OnPress and OnDrag messages of the UI's event system.
    /// </summary>
    public class SwipeController : MonoBehaviour
    {
        public enum Directions { Up, Down, Left, Right }

        public enum Movements { Horizontal, Vertical }

        public delegate void SwipeDelegate(Directions direction);

        public Movements Movement;
        public float MinTimeResponseValue = 0.3f;
        public float MinDistanceResponseValue = 100f;

        private float _pressTime;
        private float _distance;

        public event SwipeDelegate Swiped;

        protected Directions Direction { get; private set; }

        protected void OnEnable()
        {
            OnEnabling();
        }

        protected void Start()
        {
            OnStarting();
        }

        protected virtual void OnEnabling()
        {
        }

        protected virtual void OnStarting()
        {
        }

        public virtual void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                // Time and distance are measured per gesture.
                _pressTime = Time.time;
                _distance = 0;
                return;
            }

            if (CanSwipe())
            {
                OnSwiped(Direction);
            }
        }

        public virtual void OnDrag(Vector2 delta)
        {
            // Signed deltas on the Movement axis: dragging back and forth cancels out, and the
            // sign after the last event picks the direction.
            _distance += Movement == Movements.Horizontal ? delta.x : delta.y;
            Direction = Movement == Movements.Horizontal
                ? (_distance > 0 ? Directions.Right : Directions.Left)
                : (_distance > 0 ? Directions.Up : Directions.Down);
        }

        public virtual void OnSwiped(Directions direction)
        {
            _distance = 0;
            if (Swiped != null)
            {
                Swiped(direction);
            }
        }

        protected bool CanSwipe()
        {
            var distance = Mathf.Abs(_distance);
            var correctDir = Movement == Movements.Horizontal
                ? Direction == Directions.Right || Direction == Directions.Left
                : Direction == Directions.Up || Direction == Directions.Down;

            return correctDir && Time.time - _pressTime <= MinTimeResponseValue && distance > MinDistanceResponseValue
                || distance > MinDistanceResponseValue;
        }
    }
}
