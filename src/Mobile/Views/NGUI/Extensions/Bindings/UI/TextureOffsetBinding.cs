/*
 * Copies a bound Rect property into the uvRect of the UITexture on the same object, keeping the
 * texture's current x, y, width or height for each component whose Ignore flag is set. Bind finds
 * the texture and the property and subscribes OnChange; Unbind releases the property.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Bindings/Texture Offset Binding")]
    [RequireComponent(typeof(UITexture))]
    public class TextureOffsetBinding : Binding
    {
        public Boolean IgnoreX;
        public Boolean IgnoreY;
        public Boolean IgnoreWidth;
        public Boolean IgnoreHeight;
        protected UITexture Texture;
        protected Property<Rect> UvRect;

        protected override void Bind()
        {
            Texture = GetComponent<UITexture>();
            if (Texture == null)
            {
                // A missing texture, or a property that is not a Rect, throws; a path that finds
                // no property just leaves the binding inactive.
                throw new NullReferenceException("Texture is not found");
            }

            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out UvRect))
            {
                throw new NullReferenceException("Property is not found");
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref UvRect);
        }

        protected override void OnChange()
        {
            if (UvRect == null)
            {
                return;
            }

            // Example: with IgnoreY set, a current uvRect of (0, 0.5, 1, 1) and a bound rect of
            // (0.25, 0, 0.5, 0.5) give (0.25, 0.5, 0.5, 0.5).
            Texture.uvRect = new Rect(IgnoreX ? Texture.uvRect.x : UvRect.Value.x, 
                                      IgnoreY ? Texture.uvRect.y : UvRect.Value.y, 
                                      IgnoreWidth ? Texture.uvRect.width : UvRect.Value.width, 
                                      IgnoreHeight ? Texture.uvRect.height : UvRect.Value.height);

            base.OnChange();
        }
    }
}
