/*
 * Minimal slider view model that mirrors an integer input value into a double slider value and
 * back, and raises OnChange each time the input side is applied. State carries the range and the
 * starting selection, and Set copies it in. The mirroring handlers are attached only while the
 * context is enabled and are removed when it is disabled.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class SliderSimpleContext : SimpleContext
    {
        public readonly IntProperty MinQuantity = new IntProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();

        public event Action OnChange;

        public void Set(State state)
        {
            // A null state leaves all current values unchanged.
            if (state == null) return;

            MinQuantity.Set(state.MinQuantity);
            MaxQuantity.Set(state.MaxQuantity);
            InputSelectorValue.Set(state.SelectorValue);
            
            // Called directly, so the slider is updated and OnChange raised even while the context
            // is disabled and the handler is detached.
            InputValueChanged();
        }
        
        protected override void OnEnabled()
        {
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= InputValueChanged;
            SliderSelectorValue.OnChange -= SliderValueChanged;
        }

        /// <summary>
        /// Values are only mirrored here; nothing clamps them to MinQuantity or MaxQuantity.
        /// </summary>
        private void InputValueChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
            if (OnChange != null)
            {
                OnChange();
            }
        }

        /// <summary>
        /// Rounds to the nearest integer with halves to even (2.5 gives 2) and writes it to the
        /// input, whose handler then raises OnChange.
        /// </summary>
        void SliderValueChanged()
        {
            InputSelectorValue.Set((int)Math.Round(SliderSelectorValue.Value));
        }


        public class State
        {
            public int MinQuantity;
            public int MaxQuantity;
            public int SelectorValue;
        }        
    }
}
