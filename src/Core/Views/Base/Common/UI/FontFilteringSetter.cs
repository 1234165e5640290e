/*
 * Sets one texture filter mode on every loaded Font at Start and sets it again each time a font
 * texture is rebuilt, until this component is destroyed.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.UI
{
    public class FontFilteringSetter : MonoBehaviour
    {
        public FilterMode FilterMode = FilterMode.Bilinear;

        private void Start()
        {
            // FindObjectsOfTypeAll also returns fonts that are loaded but not used in the scene.
            var fonts = Resources.FindObjectsOfTypeAll<Font>();
            if (fonts == null)
                return;
			
            foreach (var font in fonts)
                SetFilterMode(font);

            // The static event would keep calling this component after it is gone, so OnDestroy
            // removes the handler.
            Font.textureRebuilt += SetFilterMode;
        }

        private void OnDestroy()
        {
            Font.textureRebuilt -= SetFilterMode;
        }

        private void SetFilterMode(Font font)
        {
            if (font == null) 
                return;
			
            font.material.mainTexture.filterMode = FilterMode;
        }
    }
}
