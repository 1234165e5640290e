/*
 * Turns one flip axis of a UUIImage on or off from a bound boolean, and keeps the image's flip on
 * the other axis. The image is fetched at awake. A missing image throws when a value arrives.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI;
using JetBrains.Annotations;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [UsedImplicitly]
    public class UUISpriteFlipBinding : BooleanBinding
    {
        /// <summary>
        /// Horizontal picks the horizontal axis. Any other value, including None or Both, takes the
        /// vertical branches in ApplyNewValue.
        /// </summary>
        public FliType FliType;
        private UUIImage _image;


        protected override void OnAwake()
        {
            if (_image == null)
            {
                _image = GetComponent<UUIImage>();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_image == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }

            // Each case starts from the current flip and changes only the chosen axis. With the
            // axis set to Horizontal and a current flip of Vertical, true gives Both and false
            // leaves Vertical. With the axis set to Vertical and a current flip of Both, false
            // gives Horizontal.
            switch (_image.GetFlip())
            {
                case FliType.None:
                    _image.SetFlip(FliType == FliType.Horizontal ? newValue ? FliType.Horizontal : FliType.None : newValue ? FliType.Vertical : FliType.None);
                    break;
                case FliType.Horizontal:
                    _image.SetFlip(FliType == FliType.Horizontal ? newValue ? FliType.Horizontal : FliType.None : newValue ? FliType.Both : FliType.Horizontal);
                    break;
                case FliType.Vertical:
                    _image.SetFlip(FliType == FliType.Horizontal ? newValue ? FliType.Both : FliType.Vertical : newValue ? FliType.Vertical : FliType.None);
                    break;
                case FliType.Both:
                    _image.SetFlip(FliType == FliType.Horizontal ? newValue ? FliType.Both : FliType.Vertical : newValue ? FliType.Both : FliType.Horizontal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
