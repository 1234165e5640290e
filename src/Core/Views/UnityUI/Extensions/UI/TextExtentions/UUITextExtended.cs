using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    public class UUITextExtended : UUIText
    {
        public RectTransform MaxSizeRect;

        public override float preferredWidth
        {
            get
            {
                // MaxSizeRect must be assigned, since the getters dereference it and Awake only
                // logs when it is missing.
                return Mathf.Min(base.preferredWidth, MaxSizeRect.rect.width);
            }
        }

        public override float preferredHeight
        {
            get
            {
                return Mathf.Min(base.preferredHeight, MaxSizeRect.rect.height);
            }
        }

        public override float flexibleHeight
        {
            get
            {
                // flexibleHeight and preferredHeight are capped by the MaxSizeRect height, and
                // preferredWidth by its width.
                return Mathf.Min(base.flexibleHeight, MaxSizeRect.rect.height);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if(MaxSizeRect == null)
                Debug.LogError("MaxSizeRect not setted", gameObject);
        }

    }
}
