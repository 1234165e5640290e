/*
 * Points an NGUI reference atlas at the atlas that matches a screen scale. The atlas is loaded
 * from Resources by a path built from the scale and the atlas name.
 */
using System.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions
{
    /// <summary>
    /// Поиск атласа на диске по выбранному размеру текстуры
    /// </summary>
    public class PlatformAtlasChooser : MonoBehaviour
    {
        private const string AtlasPath = "Textures/Atlases/";

        /// <summary>
        /// Static, so one value is shared by every call; LoadAtlasReference reads it, and
        /// GetAssetsResolution only suggests a value.
        /// </summary>
        public static PlatformScale CurrentScale = PlatformScale.Hd;

        public static void LoadAtlasReference(UIAtlas referenceAtlas)
        {
            var scale = CurrentScale;

            //Build atlas path
            var building = new StringBuilder(20);
            // With Hd and an atlas named "Main" the path is "Textures/Atlases/Hd/Main_Hd".
            building.AppendFormat("{0}{1}/{2}_{3}", AtlasPath, scale, referenceAtlas.name, scale);
            var atlasResourcePath = building.ToString();

            var atlasResource = Resources.Load<UIAtlas>(atlasResourcePath);

            //Just initialize atlas with that reference object
            if (atlasResource)
                referenceAtlas.replacement = atlasResource;

            // If loading fails, any earlier replacement stays; the error is logged only when there
            // is none.
            if (referenceAtlas.replacement == null)
                Debug.LogError("Empty atlas!");
        }
        
        public static PlatformScale GetAssetsResolution()
        {
            // Screens at least 1280 pixels high get Hd, all others Sd.
            var selectHdTextures = Screen.height >= 1280;
            return !selectHdTextures ? PlatformScale.Sd : PlatformScale.Hd;
        }
    }
}
