/*
 * Slides its GameObject sideways with a TweenPosition, driven by a bound int direction. Bind
 * stores Tween.value as the home position and subscribes. OnChange tweens to the right spot (1),
 * back home (2) or to the left spot (3). Whenever the component is enabled after Bind, OnEnabled
 * snaps the object home at once.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using Assets.Core.Views.Base.Common.Bindings.Core;

    using UnityEngine;

    /// <summary>
    /// The binding tween the root menu panel jumps on 220 pixels. It's needed for correct transition
    /// </summary>
    public class SectorMenuTweenBinding : Binding
    {
        /// <summary>
        /// An absolute x coordinate, not an offset from the home position.
        /// </summary>
        private const int HorizontalShift = 220;

        /// <summary>
        /// Seconds for each directional tween.
        /// </summary>
        private const float Duration = 0.4f;

        public TweenPosition Tween;

        #region Protected fields

        /// <summary>
        /// The tween direction index
        /// </summary>
        protected Core.ViewModel.Common.Contextes.Core.Property<int> TweenDirectionIndex;

        #endregion

        #region Private fields

        private Vector3 _initPosition;

        /// <summary>
        /// The init left.
        /// </summary>
        private Vector3 _leftPosition;

        /// <summary>
        /// The init right.
        /// </summary>
        private Vector3 _rightPosition;

        /// <summary>
        /// Set by Bind and cleared by Unbind, so OnEnabled snaps home only while bound.
        /// </summary>
        private bool _initPosSet;

        #endregion

        #region Methods

        protected override void OnEnabled()
        {
            // Ensure dirty properties are not applying regardless of the activity state before binding is happened:
            if (this._initPosSet)
            {
                // A duration of 0 moves the object to home immediately.
                TweenPosition.Begin(this.gameObject, 0, _initPosition);
            }
        }

        protected override void Bind()
        {
            // Tween must be assigned before Bind, because its value becomes the home position.
            _initPosition = Tween.value;
            _leftPosition = _initPosition;
            _rightPosition = _initPosition;

            _initPosSet = true;

            this.TweenDirectionIndex = this.FindProperty<int>(this.Path);
            if (this.TweenDirectionIndex != null)
            {
                this.TweenDirectionIndex.OnChange += this.OnChange;
            }
        }

        protected override void Unbind()
        {
            _initPosSet = false;

            this.Unsubscribe(ref this.TweenDirectionIndex);
        }

        protected override void OnChange()
        {
            // Value 0 and an inactive object both leave the position unchanged.
            if (!gameObject.activeSelf || TweenDirectionIndex == 0)
            {
                return;
            }

            if (this.TweenDirectionIndex == null)
            {
                return;
            }

            // x is replaced rather than shifted, while y and z keep the home values: home (10, 5,
            // 0) gives right (220, 5, 0) and left (-220, 5, 0).
            _leftPosition.x = -HorizontalShift;
            _rightPosition.x = HorizontalShift;

            // Values other than 1 to 3 start no tween, but base.OnChange still runs.
            switch (TweenDirectionIndex.Value)
            {
                case 1:
                    TweenPosition.Begin(this.gameObject, Duration, this._rightPosition);
                    break;
                case 2:
                    TweenPosition.Begin(this.gameObject, Duration, this._initPosition);
                    break;
                case 3:
                    TweenPosition.Begin(this.gameObject, Duration, this._leftPosition);
                    break;
            }

            base.OnChange();
        }

        #endregion
    }
}
