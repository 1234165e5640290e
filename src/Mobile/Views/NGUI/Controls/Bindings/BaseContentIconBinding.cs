namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using System;

    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

    using UnityEngine;

    /// <summary>
    /// Shows the icon of a content id on the UISprite on this object. The property at Path may hold
    /// a scene object type, an int id or a long id; the sprite name is Template with the id.
    /// </summary>
    public abstract class BaseContentIconBinding : Binding
    {
        public string Template = "{0}";

        protected UISprite SpriteReceiver;

        protected Property<SceneObjectType> SceneObjectType;

        protected Property<int> ContentIdInt;

        protected Property<long> ContentIdLong;

        /// <summary>
        /// Set by subclasses that look the scene object type up by the bound id themselves.
        /// </summary>
        protected bool GetSceneObjectTypeById;

        protected override void OnAwake()
        {
            this.SpriteReceiver = this.gameObject.GetComponent<UISprite>();
            if (this.SpriteReceiver == null)
            {
                throw new NullReferenceException("SpriteReceiver == null");
            }
        }

        protected override void Bind()
        {
            var property = this.FindProperty(this.Path);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out SceneObjectType) &&
                !PropertiesHelper.TryGetProperty(property, out ContentIdInt) &&
                !PropertiesHelper.TryGetProperty(property, out ContentIdLong))
            {
                return;
            }

            property.OnChange += this.OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SceneObjectType);
            this.Unsubscribe(ref ContentIdInt);
            this.Unsubscribe(ref ContentIdLong);
        }

        /// <summary>
        /// A scene object type wins over an int id, and an int id over a long one. With none bound
        /// the sprite stays as it was.
        /// </summary>
        protected override void OnChange()
        {
            long contentId = -1;
            if (this.SceneObjectType != null && this.SceneObjectType.Value != null)
            {
                contentId = this.SceneObjectType.Value.Id;
            }
            else if (this.ContentIdInt != null)
            {
                contentId = this.ContentIdInt.Value;
            }
            else if (this.ContentIdLong != null)
            {
                contentId = this.ContentIdLong.Value;
            }

            if (contentId >= 0)
            {
                this.SetContentFrame(contentId);
            }

            base.OnChange();
        }

        protected virtual void SetContentFrame(long contentId)
        {
            if (this.SpriteReceiver == null)
            {
                return;
            }

            this.SpriteReceiver.spriteName = string.Format(this.Template, contentId);
        }
    }
}
