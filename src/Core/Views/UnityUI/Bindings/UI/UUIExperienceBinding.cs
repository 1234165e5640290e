/*
 * Fills an Image in proportion to a value divided by a next value, such as experience toward the
 * next level. Both paths get a numeric helper, and a change on either one recomputes the fill.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIExperienceBinding : Binding
    {
        /// <summary>
        /// Margin kept at each end of the fill range.
        /// </summary>
        public float Shift = 0.07f;
        public BindingPath NextValue;
        public Image ImageReceiver;

        private Property _valueProperty;
        private Property _nextValueProperty;

        private NumericPropertiesHelper _valueHelper;
        private NumericPropertiesHelper _nextValueHalper;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            // NextValue is registered alongside the main Path so it is resolved during binding.
            RegisterNotEmptyPath(NextValue);
        }

        protected override void Unbind()
        {
            base.Unbind();
            Unsubscribe(ref _valueProperty);
            Unsubscribe(ref _nextValueProperty);
            _valueHelper = null;
            _nextValueHalper = null;
        }

        protected override void Bind()
        {
            base.Bind();
            InitProperty(Path, out _valueProperty, out _valueHelper);
            InitProperty(NextValue, out _nextValueProperty, out _nextValueHalper);
        }

        private void InitProperty(BindingPath path, out Property property, out NumericPropertiesHelper helper)
        {
            // An empty path leaves the helper null, and OnChange then does nothing.
            if (path.Empty)
            {
                property = null;
                helper = null;
                return;
            }
            property = FindProperty(path);
            if (property != null)
            {
                property.OnChange += OnChange;
                helper = new NumericPropertiesHelper();
                helper.UpdateGetter(property);
            }
            else
            {
                helper = null;
            }
        }

        protected override void OnChange()
        {
            // Both helpers must exist, so the fill updates only after both paths have resolved.
            if (ImageReceiver == null || _valueHelper == null 
                || _nextValueHalper == null)
            {
                return;
            }
            double currentPercent = _valueHelper.GetValue()/_nextValueHalper.GetValue();
            // The ratio is mapped into the range from Shift to 1 - Shift. With Shift 0.07, value
            // 50 and next value 100 give 0.5 * 0.86 + 0.07 = 0.5. A value of 0 gives 0.07, and a
            // value equal to the next value gives 0.93. The ratio itself is not clamped here.
            double clampValue = currentPercent*(1 - Shift*2) + Shift;
    
            ImageReceiver.fillAmount = (float)clampValue;
        }
    }
}
