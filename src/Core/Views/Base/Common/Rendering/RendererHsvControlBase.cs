using UnityEngine;

namespace Assets.Core.Views.Base.Common.Rendering
{
    /// <summary>
    /// Sets an HSV shift as a vector parameter of the material of the Renderer on this object.
    /// Subclasses call InitControlHsv first and run timed changes with their own tweener.
    /// </summary>
    public abstract class RendererHsvControlBase : MonoBehaviour, IHsvChangeable
    {
        public const string HsvParamNameDefault = "_HSV";

        private Material _material;
        private string _paramName = HsvParamNameDefault;
        private Vector3 _defaultHsv;
        private Vector3 _currentHsv;

        public Vector3 CurrentHsv
        {
            get { return _currentHsv; }
        }

        public bool IsHaveOwnTweener
        {
            get { return true; }
        }

        /// <summary>
        /// Takes this renderer's own material and applies defaultHsv, which ResetHsv returns to.
        /// </summary>
        protected void InitControlHsv(Vector3 defaultHsv, string paramName)
        {
            _paramName = paramName;
            _defaultHsv = defaultHsv;
            var targetRenderer = GetComponent<Renderer>();
            _material = targetRenderer != null ? targetRenderer.material : null;
            SetHsv(defaultHsv);
        }

        public void SetHsv(Vector3 value)
        {
            _currentHsv = value;
            if (_material != null)
            {
                _material.SetVector(_paramName, new Vector4(value.x, value.y, value.z, 0f));
            }
        }

        public void ResetHsv()
        {
            StopTweener();
            SetHsv(_defaultHsv);
        }

        public abstract void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve);

        protected abstract void StopTweener();
    }
}
