/*
 * Copies CustomShaderValue into the float property named ValueName on the attached Image's
 * material every frame, and writes the value captured at Awake back when the component is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Common.Misc
{
    [RequireComponent(typeof(Image))]
    public class UUISetShaderValue : MonoBehaviour
    {
        #region PUBLIC FIELDS/PROPERTIES

        public float CustomShaderValue;
        public string ValueName;

        #endregion

        #region PRIVATE FIELDS/PROPERTIES

        private float _originalValue;
        private Image _img;
        private bool _readyForBlur;

        #endregion

        #region UNITY CALLBACKS

        protected void Awake()
        {
            _img = gameObject.GetComponent(typeof(Image)) as Image;
            // The value restored on disable is this field's own value at Awake, not the material's
            // current property, so later changes to CustomShaderValue are undone.
            _originalValue = CustomShaderValue;

            if (_img == null)
            {
                return;
            }

            // Set only when an Image was found, so Update and OnDisable make no material writes
            // otherwise.
            _readyForBlur = true;
        }

        protected void Update()
        {
            if (_readyForBlur)
            {
                _img.material.SetFloat(ValueName, CustomShaderValue);
            }
        }

        protected void OnDisable()
        {
            if (_readyForBlur)
            {
                _img.material.SetFloat(ValueName, _originalValue);
            }
        }

        #endregion
    }
}
