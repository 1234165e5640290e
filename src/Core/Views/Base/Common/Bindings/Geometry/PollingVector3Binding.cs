using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Geometry
{
    /// <summary>
    /// Two-way Vector3 binding: a change of the bound value goes to SetValue, and each frame the
    /// view's GetValue is compared with the last value and, when it moved, written back.
    /// </summary>
    public abstract class PollingVector3Binding : Binding
    {
        private readonly Vector3PropertyHelper _helper = new Vector3PropertyHelper();
        private Property _property;
        private Vector3 _lastValue;

        protected override void Bind()
        {
            _property = FindProperty(Path);
            if (_property == null || !_helper.UpdateGetter(_property))
            {
                _property = null;
                return;
            }

            _helper.UpdateSetter(_property);
            Subscribe(_property);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
        }

        protected override void OnChange()
        {
            if (_property == null)
                return;

            _lastValue = _helper.GetValue();
            SetValue(_lastValue);
            base.OnChange();
        }

        protected void Update()
        {
            if (_property == null)
                return;

            var value = GetValue();
            if (value == _lastValue)
                return;

            _lastValue = value;
            _helper.SetValue(value);
        }

        protected abstract Vector3 GetValue();

        protected abstract void SetValue(Vector3 value);
    }
}
