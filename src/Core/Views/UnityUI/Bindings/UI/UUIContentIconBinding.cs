/*
 * Shows a content icon picked by an id read from a bound view-model property. Bind tries the found
 * property as a scene object type, then as an int, long and string id, keeps the first typed view
 * that succeeds, and subscribes OnChange. OnChange turns the current id into text,
 * SetContentSprite formats it into a sprite name through Template, and the ContentProvider looks
 * the sprite up under ContentType. The result goes to whichever of an Image and a SpriteRenderer
 * on the same object exist, and OnAwake requires at least one of them.
 */
using System;
using System.Globalization;
using Assets.Core.Dependencies.Config;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Core.Views.Base.Common.Configuration;
using Assets.Core.Views.Base.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    /// <summary>
    /// Subclasses can replace the sprite naming through MakeSpriteName and the output through
    /// SetContentSprite.
    /// </summary>
    public class UUIContentIconBinding : Binding
    {
        /// <summary>
        /// Chooses which category the ContentProvider searches. When ContentTypeBySceneObject is
        /// set, Bind may overwrite it.
        /// </summary>
        public ContentType ContentType;
        public bool KeepOriginalSize;
        public bool ContentTypeBySceneObject;
        /// <summary>
        /// Format string with the id as {0}.
        /// </summary>
        public string Template = "{0}";

        private Image ImageReceiver;
        private SpriteRenderer SpriteReceiver;
        private Property<int> ContentIdInt;
        private Property<long> ContentIdLong;
        private Property<string> ContentIdString;
        private Property<SceneObjectType> SceneObjectType;

        protected override void OnAwake()
        {
            ImageReceiver = gameObject.GetComponent<Image>();
            SpriteReceiver = gameObject.GetComponent<SpriteRenderer>();

            // Both receivers may be present, and then both get the sprite.
            if (ImageReceiver == null && SpriteReceiver == null)
            {
                throw new NullReferenceException("ImageReceiver == null");
            }
        }

        protected override void Bind()
        {
            BindingPath path = Path;
            Property property = FindProperty(path);
            if (property == null)
                return;

            // The && chain stops at the first successful TryGetProperty, so the scene object type
            // is tried first and the string last. If none succeeds, OnChange is never subscribed.
            if (!property.TryGetProperty(out SceneObjectType) &&
                !property.TryGetProperty(out ContentIdInt) &&
                !property.TryGetProperty(out ContentIdLong) &&
                !property.TryGetProperty(out ContentIdString))
                return;

            // The category is derived once, at bind time, and is not recomputed when the value
            // changes later. When several flags are true, the later check wins, so troop beats
            // technology and technology beats building.
            if (ContentTypeBySceneObject && SceneObjectType != null && SceneObjectType.Value != null)
            {
                if (SceneObjectType.Value.IsBuilding)
                    ContentType = ContentType.Buildings;
                if (SceneObjectType.Value.IsTechnology)
                    ContentType = ContentType.Technologies;
                if (SceneObjectType.Value.IsTroop)
                    ContentType = ContentType.Troops;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref SceneObjectType);
            Unsubscribe(ref ContentIdInt);
            Unsubscribe(ref ContentIdLong);
            Unsubscribe(ref ContentIdString);
        }

        protected override void OnChange()
        {
            // Ids are formatted with the invariant culture so sprite names do not vary with the
            // device locale.
            if (SceneObjectType != null && SceneObjectType.Value != null)
            {
                SetContentSprite(SceneObjectType.Value.Id.ToString(CultureInfo.InvariantCulture));
            }
            else if (ContentIdInt != null)
            {
                SetContentSprite(ContentIdInt.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (ContentIdLong != null)
            {
                SetContentSprite(ContentIdLong.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (ContentIdString != null)
            {
                SetContentSprite(ContentIdString.Value);
            }
            base.OnChange();
        }

        protected virtual string MakeSpriteName(string value)
        {
            // If LocalizeFormat yields "icon_{0}", content id "42" gives "icon_42".
            return string.Format(TextBinding.LocalizeFormat(Template), value);
        }

        protected virtual void SetContentSprite(string contentId)
        {
            string spriteName = MakeSpriteName(contentId);
            if (ImageReceiver)
            {
                ImageReceiver.sprite = ProjectConfigurationObject<ContentProvider>.Instance.GetSpriteByName(ContentType, spriteName);
            }
            if (SpriteReceiver)
            {
                SpriteReceiver.sprite = ProjectConfigurationObject<ContentProvider>.Instance.GetSpriteByName(ContentType, spriteName);
            }

            // SetNativeSize exists only on the UI Image, so the SpriteRenderer keeps its size.
            if (KeepOriginalSize && ImageReceiver)
            {
                ImageReceiver.SetNativeSize();
            }
        }
    }
}
