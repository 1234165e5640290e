/*
 * Lets a swipe that starts near an edge of the forms layer navigate between forms. A swipe from
 * the left edge toward the right opens the previous form, and a downward swipe from the bottom
 * edge closes the current form when UseVerticalSwipe is set. OnStarting reads the layer size once
 * and derives the edge band. Update polls single-finger touches and calls OnPress, which
 * classifies the edge, sets Movement and MinDistanceResponseValue on the base SwipeController and
 * starts DragHandler. DragHandler feeds per-frame deltas to OnDrag until release, and the OnSwiped
 * override acts on the finished direction.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Swipe
{
    public class SwipeFormController : SwipeController
    {
        public bool UseVerticalSwipe;

        private float _height;
        private float _width;
        /// <summary>
        /// Width of the edge band as a percent of the layer width, turned into pixels by
        /// OnStarting.
        /// </summary>
        public int ResponceSpaceInPercentage = 4;
        /// <summary>
        /// Band width in the same units as touch positions; it stays 35 until OnStarting replaces
        /// it.
        /// </summary>
        private float _responceSpace = 35;
        private Vector2 _touchPosition = Vector2.zero;

        /// <summary>
        /// Edge where the last edge touch began; a press in the middle leaves it unchanged.
        /// </summary>
        private Directions _touchBorder;
        private bool _isTouched;

        protected override void OnStarting()
        {
            Vector2 rootSize = AppViewModel.Layers.GetRootSize(LayerId.Forms);
            _height = rootSize.y;
            _width = rootSize.x;
            // For example, a width of 1080 at 4 percent gives a band of 43.2, so only touches with
            // x below 43.2 count as the left edge.
            _responceSpace = _width * ResponceSpaceInPercentage / 100;
        }

        public void Update()
        {
            // While animation is off nothing is polled, and that includes release detection.
            if (FormsController.EnableFormAnimation == false)
            {
                return;
            }

            // Only a press that begins with exactly one finger starts handling; gestures that
            // begin with two fingers are ignored.
            if (Input.touchCount == 1)
            {
                Touch firstTouch = Input.GetTouch(0);
                if (firstTouch.phase == TouchPhase.Began)
                {
                    _touchPosition = Input.GetTouch(0).position;
                    OnPress(true);
                    // Returning here skips the release check in the same frame the press began.
                    return;
                }
            }

            if (_isTouched)
            {
                // Touch count is checked first, so GetTouch(0) is never called when no finger is
                // down.
                if (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    OnPress(false);
                }
            }
        }

        public override void OnPress(bool isPressed)
        {
            _isTouched = isPressed;

            if (isPressed)
            {
                // Left and right are tested before bottom and top, so a corner touch counts as
                // horizontal. With a band of 43.2, a touch at (20, 10) is Left, not Down.
                if (_touchPosition.x < _responceSpace)
                {
                    _touchBorder = Directions.Left;
                }
                else if (_touchPosition.x > _width - _responceSpace)
                {
                    _touchBorder = Directions.Right;
                }
                else if (_touchPosition.y < _responceSpace)
                {
                    _touchBorder = Directions.Down;
                }
                else if (_touchPosition.y > _height - _responceSpace)
                {
                    _touchBorder = Directions.Up;
                }
                else
                {
                    // A touch in the middle goes to the base without a drag coroutine, and
                    // Movement and the threshold keep their previous values.
                    base.OnPress(true);
                    return;
                }

                Movement = _touchBorder == Directions.Left || _touchBorder == Directions.Right ? Movements.Horizontal : Movements.Vertical;
                // The swipe must cover half the relevant side; for a width of 1080 that is 540.
                MinDistanceResponseValue = (Movement == Movements.Horizontal ? _width : _height) / 2;
                StartCoroutine(DragHandler());
            }
            // Reached for both press and release, so the base sees every state change after the
            // edge setup.
            base.OnPress(isPressed);
        }

        public virtual System.Collections.IEnumerator DragHandler()
        {
            // Each step sends the movement since the previous frame. For example, a last position
            // of (100, 500) and a current one of (130, 498) send (30, -2), and the current
            // position becomes the new reference.
            while (_isTouched)
            {
                var delta = Input.GetTouch(0).position;
                Vector2 pos = delta;
                delta -= _touchPosition;
                _touchPosition = pos;
                OnDrag(delta);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Only two cases act. Down closes the form if the press began at the bottom edge and
        /// vertical swipe is enabled, and Right opens the previous form if the press began at the
        /// left edge. All other directions are ignored.
        /// </summary>
        public override void OnSwiped(Directions direction)
        {
            switch (direction)
            {
                case Directions.Down:
                    if (_touchBorder == Directions.Down && UseVerticalSwipe)
                    {
                        AppViewModel.Forms.Close();
                    }
                    break;
                case Directions.Right:
                    if (_touchBorder == Directions.Left)
                    {
                        AppViewModel.Forms.OpenPrevious();
                    }
                    break;
            }
        }
    }
}
