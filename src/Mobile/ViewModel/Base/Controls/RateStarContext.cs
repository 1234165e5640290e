/*
 * One star in a rating row. The owner gives each star its index and a callback through Set, a
 * click reports that index back, and the owner drives the Selected flag through OnSelect.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class RateStarContext : SimpleContext, ISettableContext<RateStarContext.Parameters>
    {
        public class Parameters
        {
            public int Index;

            public Action<int> OnSelectionChanged;
        }

        public readonly BoolProperty Selected = new BoolProperty();

        private int _index;

        private Action<int> _onSelectionChanged;

        public RateStarContext()
        {
        }

        public void Set(Parameters data)
        {
            _index = data.Index;
            _onSelectionChanged = data.OnSelectionChanged;
        }

        public void OnSelect(bool value)
        {
            Selected.Set(value);
        }

        /// <summary>
        /// Does nothing when Set has not supplied a callback.
        /// </summary>
        public void OnClick()
        {
            if (_onSelectionChanged != null)
            {
                _onSelectionChanged(_index);
            }
        }
    }
}
