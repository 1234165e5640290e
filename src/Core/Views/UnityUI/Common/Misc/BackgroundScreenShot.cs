using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    /// <summary>
    /// Used to swap the background between the scene and a static screenshot
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class BackgroundScreenShot : MonoBehaviour
    {
        private RawImage _img;
        private Texture2D _tex;

        // Use this for initialization
        public void Awake()
        {
            _img = gameObject.GetComponent(typeof(RawImage)) as RawImage;
            if (_img == null)
            {
                return;
            }

            // Initialise the background component to disabled so the camera shows only the scene.
            _img.enabled = false;
        }

        /// <summary>
        /// Takes a new screenshot each time the component is enabled, as OnDisable releases the
        /// last one.
        /// </summary>
        public void OnEnable()
        {
            if (_img != null)
            {
                StartCoroutine(takescreenshot());
            }
        }

        private IEnumerator takescreenshot()
        {
            // ReadPixels copies from the frame being rendered, so the read must wait until
            // rendering has finished; reading during Awake would capture an incomplete frame.
            yield return new WaitForEndOfFrame();
            DoScreenShot();
        }

        /// <summary>
        /// Activates the background with the supplied screenshot
        /// </summary>
        public void DoScreenShot()
        {
            if (_tex != null)
            {
                // Ensure there's no lingering screenshot before taking a new one.
                OnDisable();
            }

            // The texture matches the current screen size, so a screenshot taken after a resize
            // gets new dimensions.
            _tex = new Texture2D(Screen.width, Screen.height);
            var rect = new Rect(0, 0, Screen.width, Screen.height);
            _tex.ReadPixels(rect, 0, 0, false);
            // Apply uploads the pixels read into the texture so the RawImage can display them.
            _tex.Apply();

            _img.texture = _tex;
            _img.enabled = true;
        }

        /// <summary>
        /// Destroys the screenshot texture so we can release the memory
        /// </summary>
        public void OnDisable()
        {
            // The texture is destroyed here and the RawImage is hidden so the scene shows again.
            if (_img != null)
            {
                _img.enabled = false;
                _img.texture = null;
            }
            Destroy(_tex);
            _tex = null;
        }
    }
}
