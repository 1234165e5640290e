/*
 * Variant of the content icon binding that applies the looked-up sprite as the mask of a
 * MaskableImage instead of setting an Image or SpriteRenderer sprite.
 */
using Assets.Core.Dependencies.Config;
using Assets.Core.Views.Base.Common.Configuration;
using Assets.Core.Views.UnityUI.Extensions.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIContentMaskBinding : UUIContentIconBinding
    {
        private MaskableImage _receiver;

        /// <summary>
        /// Does not call the base OnAwake, so no Image or SpriteRenderer is required. Without a
        /// MaskableImage, nothing is shown.
        /// </summary>
        protected override void OnAwake()
        {
            _receiver = GetComponent<MaskableImage>();
        }

        protected override void SetContentSprite(string contentId)
        {
            if (_receiver == null)
            {
                return;
            }
            string spriteName = MakeSpriteName(contentId);
            _receiver.SetMask(ProjectConfigurationObject<ContentProvider>.Instance.GetSpriteByName(ContentType, spriteName));
        }
    }
}
