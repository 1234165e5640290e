/*
 * Binding that treats the value of a bound property as a URL and downloads it with WWW through
 * Loader. On success it builds a sprite from the downloaded texture and assigns it to the Image on
 * the same object. On failure it only logs the URL.
 */
namespace Assets.Core.Views.UnityUI.Common
{
    using Assets.Core.Dependencies.Logging;
    using Assets.Core.Dependencies.Web;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core;
    using System.Reflection;
    using UnityEngine;
    using UnityEngine.UI;
    using Property = Assets.Core.ViewModel.Common.Contextes.Core.Property;

    [RequireComponent(typeof(Image))]
    public class ImageLoader : Binding
    {
        protected Property _targetProperty;

        protected override void Bind()
        {
            // If no property matches Path, no request is made and the Image keeps its current
            // sprite.
            _targetProperty = FindProperty(Path);
            if (_targetProperty == null)
            {
                return;
            }

            // The property's raw value is converted to a string and used directly as the URL.
            var www = new WWW(_targetProperty.GetRawValue().ToString());
            Loader.Load(www, OnLoadOk, OnLoadError);
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private void OnLoadOk(WWW www)
        {
            Log.Info("Resourse is loaded.\n\t Url = " + www.url);
            var image = GetComponent<Image>();
            if (image == null)
            {
                // RequireComponent normally keeps an Image present; this guard logs at debug level
                // and skips the assignment.
                Log.Debug("Invalid operation exeption. Component \"Image\" doesn't exist.");
                return;
            }
            // The sprite covers the whole texture, from (0,0) to its full width and height, with
            // its pivot at the bottom-left corner.
            image.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
        }

        private void OnLoadError(WWW www)
        {
            Log.Info("Resourse loading error. \n\t Url =  " + www.url);
        }
    }
}
