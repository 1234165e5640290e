/*
 * View model for a quantity slider that keeps an integer input value and a double slider value in
 * step, clamping selections between zero and MaxQuantity. A slider move is rounded and passed
 * through SetValue, which writes the input. The input handler then copies the value back to the
 * slider and refreshes the spare count, and OnSelectedValueChanged reports the clamped value. The
 * handlers are attached in OnEnabled, and subclasses supply the available quantity and the spare
 * count through virtual hooks that do nothing here.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public abstract class SliderControlBaseContext : RefreshableContext
    {
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        public readonly IntProperty MinQuantityLabel = new IntProperty();
        public readonly IntProperty SliderStopValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public Action<int> OnSelectedValueChanged;

        public int Value
        {
            // Current selection as held by the integer input property.
            get { return InputSelectorValue == null ? 0 : InputSelectorValue.Value; }
        }

        public int MaxValue
        {
            get { return MaxQuantity == null ? 0 : MaxQuantity.Value; }
        }

        /// <summary>
        /// Stored by the Set overloads for subclasses; nothing in this class reads it.
        /// </summary>
        protected SliderSelectableType SliderSelectableType;

        /// <summary>
        /// The type is stored before the subclass computes the available quantity, so
        /// SetAvailableQuantity already sees the new type.
        /// </summary>
        protected void Set(UserReadGuard user, SliderSelectableType sliderSelectableType)
        {
            SliderSelectableType = sliderSelectableType;
            SetAvailableQuantity(user);
        }

        protected void Set(UserReadGuard user)
        {
            SetAvailableQuantity(user);
        }

        public void Set(SliderSelectableType sliderSelectableType)
        {
            SliderSelectableType = sliderSelectableType;
        }

        /// <summary>
        /// Sets the range to 1..maxQuantity and clears both selector values to 0. SetValue clamps
        /// at 0, not at MinQuantity, so only DecreaseValue keeps to the minimum of 1.
        /// </summary>
        public virtual void Set(int maxQuantity)
        {
            MaxQuantity.Set(maxQuantity);
            MinQuantity.Set(1);
            MinQuantityLabel.Set(1);
            InputSelectorValue.Set(0);
            SliderSelectorValue.Set(0);            
        }

        /// <summary>
        /// The input and slider properties update each other through these handlers; without the
        /// subscriptions the two values would not follow each other.
        /// </summary>
        protected override void OnEnabled()
        {
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
            MaxQuantity.OnChange += OnMaxQuantityChanged;
            SliderStopValue.OnChange += OnStopValueChanged;
        }

        public void SetMaxQuantity()
        {
            SetValue(MaxValue);
        }

        /// <summary>
        /// Clears the selection first, then lets the subclass recompute the available quantity for
        /// the user.
        /// </summary>
        public void Reset(UserReadGuard user)
        {
            Reset();
            SetAvailableQuantity(user);
        }

        public void Reset()
        {
            SetValue(0);
        }

        public void DecreaseSelectedQuantity()
        {
            DecreaseValue();
        }

        public void IncreaseSelectedQuantity()
        {
            IncreaseValue();
        }

        private void OnStopValueChanged()
        {           
        }

        /// <summary>
        /// Only a maximum of 0 forces the selection to 0; other changes to the maximum leave the
        /// current selection as it is, even when it is now above the new maximum.
        /// </summary>
        private void OnMaxQuantityChanged()
        {
            ZeroBorderReachCheck(MaxQuantity.Value);
        }

        /// <summary>
        /// Clamps to the range 0..MaxValue: with MaxValue 10, an input of 15 becomes 10 and -3
        /// becomes 0. The clamped value goes to the input property, and then the subclass refreshes
        /// its spare count.
        /// </summary>
        protected virtual void SetValue(int quantity)
        {
            int actuallQuantity = quantity;
            if (quantity > MaxValue)
            {
                actuallQuantity = MaxValue;
            }
            else if (quantity < 0)
            {
                actuallQuantity = 0;
            }
            InputSelectorValue.Set(actuallQuantity);
            SetSpareCountValue();
        }

        public void SetSelectorValue(int quantity)
        {
            SetValue(quantity);
        }

        private void ZeroBorderReachCheck(int value)
        {
            if (value != 0) return;
            SetValue(0);
        }

        /// <summary>
        /// Mirrors the input into the slider, so typing a number moves the slider.
        /// </summary>
        private void SelectionInputChanged()
        {
            SliderSelectorValue.Set(Value);
            SetSpareCountValue();
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 3.6 gives 4 and 2.5 gives 2. The rounded value is
        /// clamped by SetValue, and the listener receives the clamped Value, not the raw slider
        /// position.
        /// </summary>
        private void ChangeSelectedValue()
        {
            var intValue = (int)Math.Round(SliderSelectorValue.Value);
            SetValue(intValue);
            if (OnSelectedValueChanged != null)
            {
                OnSelectedValueChanged(Value);
            }
        }

        /// <summary>
        /// Steps the slider up by one unless the rounded value has reached MaxQuantity; the slider
        /// handler then clamps the value and applies it.
        /// </summary>
        private void IncreaseValue()
        {
            var quantity = Math.Round(SliderSelectorValue.Value);
            if (quantity >= MaxQuantity.Value) return;
            SliderSelectorValue.Set(++quantity);
        }

        /// <summary>
        /// Steps down by one but stops at MinQuantity, so the step buttons cannot go below 1 after
        /// Set(int), while SetValue can still set 0.
        /// </summary>
        private void DecreaseValue()
        {
            var quantity = (int)Math.Round(SliderSelectorValue.Value);
            if (quantity <= MinQuantity.Value) return;
            SliderSelectorValue.Set(--quantity);
        }        

        /// <summary>
        /// Hook that runs after every SetValue and every input change; it is empty here.
        /// </summary>
        protected virtual void SetSpareCountValue()
        {
        }

        /// <summary>
        /// Returns 0 unless a subclass overrides it; this class never calls it.
        /// </summary>
        protected virtual int GetAvailableQuantity(UserReadGuard user)
        {
            return 0;
        }

        /// <summary>
        /// Hook called by Set and Reset when a user is given; it does nothing here.
        /// </summary>
        protected virtual void SetAvailableQuantity(UserReadGuard user)
        {
        }
    }
}
