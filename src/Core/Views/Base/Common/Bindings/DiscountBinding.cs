/*
 * Writes the discount type chosen by the selected tab into an int property, where each tab index
 * maps to the entry at that index in DiscountType. The write happens whenever the tab manager
 * reports a new selected index.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Object = UnityEngine.Object;


using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Buttons;

namespace Assets.Core.Views.Base.Common.Bindings
{
    public class DiscountBinding : Binding
    {
        [SerializeField] public List<StaticDiscountTypeId> DiscountType;

        public TabManager TabManager;
        private Property<int> _discountTypeProperty;

        protected override void Bind()
        {
            _discountTypeProperty = FindProperty<int>(Path);
            if (TabManager != null)
                TabManager.OnSelectedIndexChanged += OnChange;
        }

        protected override void Unbind()
        {
            _discountTypeProperty = null;
            if (TabManager != null)
                TabManager.OnSelectedIndexChanged -= OnChange;
        }

        protected override void OnChange()
        {
            if(_discountTypeProperty == null || TabManager.SelectedIndex < 0)
                return;

            // An index past the end of the list writes -1, for example index 3 with two entries; a
            // negative index writes nothing.
            if (TabManager.SelectedIndex >= DiscountType.Count)
            {
                _discountTypeProperty.Set(-1);
                return;
            }
            _discountTypeProperty.Set((int)DiscountType[TabManager.SelectedIndex]);
        }

    }
}
