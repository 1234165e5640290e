/*
 * Holds the selection state for one troop type: a slider value and an integer input kept in step,
 * with attack, defense, speed and antigen totals recomputed for the chosen count. Set must be
 * called first to supply the type and the maximum. The property subscriptions exist only while the
 * context is enabled. When the rounded quantity changes, the totals are recalculated and
 * OnSelectedCountChange is raised with the type id, followed by OnSupportGroupChange.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
	public class RegularTroopItemContext : SimpleContext
    {
        public event Action<int> OnSelectedCountChange;
        public event Action OnSupportGroupChange;

        public readonly IntProperty MinCount = new IntProperty();
        public readonly IntProperty FringeCount = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();
        public readonly DoubleProperty SingleTroopAntigen = new DoubleProperty();

        public readonly DoubleProperty TroopSpeed = new DoubleProperty();
        public readonly DoubleProperty TroopAttack = new DoubleProperty();
        public readonly DoubleProperty TroopDefense = new DoubleProperty();

        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty InputSelectorValue = new IntProperty();

        /// <summary>
        /// Last rounded quantity handled by ChangeSelectedValue; slider values that round to it
        /// skip recalculation and events.
        /// </summary>
        private int _prevQuantity;
        private SceneObjectType _sceneObjectType;
        private double _speed;
        /// <summary>
        /// Upper bound for selection, taken from the total count in Set; 0 when the total is
        /// missing.
        /// </summary>
        private int _maxCount;

        public RegularTroopItemContext()
        { }

        public void Set(SceneObjectType sceneObjectType, TroopsCount count)
        {
            // A null type leaves all earlier state unchanged.
            if (sceneObjectType == null)
            {
                return;
            }

            _sceneObjectType = sceneObjectType;
            _maxCount = (count.TotalCount != null) ? (int)count.TotalCount.Value : 0;
            Count.Set(_maxCount);
            FringeCount.Set(_maxCount);
            MinCount.Set(0);
            SliderSelectorValue.Set(0);
            // Speed is taken from the first level entry. Antigen below comes from level 1 and is
            // stored as its absolute integer value.
            _speed = _sceneObjectType.TroopsInfo.LevelInfos[0].Speed;

            double antigen = sceneObjectType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen;
            SingleTroopAntigen.Set(Mathf.Abs((int)antigen));
        }

        protected override void OnEnabled()
        {
            // Input changes are pushed to the slider and slider changes back to the input, so
            // either control updates the other.
            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= SelectionInputChanged;
            SliderSelectorValue.OnChange -= ChangeSelectedValue;
        }

        protected void SelectionInputChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected void ChangeSelectedValue()
        {
            // Example: a slider value of 2.6 rounds to 3. That value is written to the input and,
            // if it differs from the previous quantity, triggers recalculation.
            int quantity = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(quantity);

            if (quantity == _prevQuantity)
            {
                return;
            }

            _prevQuantity = quantity;

			// Both calculations read InputSelectorValue, which was just set to the rounded
			// quantity.
			CalculateTroopInfo();
			CalculateAntigenInfo();

            if (OnSelectedCountChange != null)
            {
                OnSelectedCountChange(_sceneObjectType.Id);
            }
            if (OnSupportGroupChange != null)
            {
                OnSupportGroupChange();
            }
        }

		public void CalculateTroopInfo()
        {
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				TroopAttack.Set(user.Troops.GetAttackPower(_sceneObjectType) * InputSelectorValue.Value);
				TroopDefense.Set(user.Troops.GetAverageDefenderPower(_sceneObjectType) * InputSelectorValue.Value);

				// Speed shows 0 when nothing is selected; otherwise it is the per-troop speed,
				// whatever the count.
				TroopSpeed.Set(InputSelectorValue.Value != 0 ? _speed : 0);
			}
        }

		public void CalculateAntigenInfo()
        {
			// Example: a level-1 antigen of -4.7 truncates to -4, giving 4 per troop, so 5
			// selected troops show 20.
			int antigen = Mathf.Abs((int)_sceneObjectType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen);
			SelectedTroopsAntigen.Set(antigen * InputSelectorValue.Value);
        }

        public void SelectCustomTroopsAmount(int amount)
        {
            // Amounts above _maxCount are capped to it.
            InputSelectorValue.Set(amount <= _maxCount ? amount : _maxCount);
        }

        public void SelectTroopsAmount(int val)
        {
            InputSelectorValue.Set(val <= _maxCount ? val : _maxCount);
        }

        public void UnselectMaxTroopsAmount()
        {
            // The event is raised here directly, so listeners hear of the reset even while the
            // context is disabled and the input is not linked to the slider.
            InputSelectorValue.Set(0);

            if (OnSelectedCountChange != null)
            {
                OnSelectedCountChange(_sceneObjectType.Id);
            }
        }

        public void IncreaseSelectedQuantity()
        {
            double newValue = SliderSelectorValue.Value;
            // Steps up by one and stops once the slider has reached _maxCount.
            if (newValue >= _maxCount)
            {
                return;
            }

            SliderSelectorValue.Set(++newValue);
        }

        public void DecreaseSelectedQuantity()
        {
            double newValue = SliderSelectorValue.Value;
            // No step is taken when there is nothing to select or the value is already at or below
            // zero; the result is also clamped at 0.
            if (_maxCount == 0 || newValue <= 0)
	        {
	            return;
	        }

            SliderSelectorValue.Set(Math.Max(0, --newValue));
        }
	}
}
