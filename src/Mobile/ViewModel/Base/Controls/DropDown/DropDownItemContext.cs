/*
 * Holds one drop-down entry, with its display text, its Index in the owning list and a Selected
 * flag, all filled from a Params value, and forwards clicks to the callback carried in that
 * Params.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.DropDown
{
    public class DropDownItemContext : SimpleContext, ISettableContext<DropDownItemContext.Params>
    {
        public readonly BoolProperty Selected = new BoolProperty();
        public readonly StringProperty TextValue = new StringProperty();

        /// <summary>
        /// Receives Index on click; DropDownContext supplies its OnSelectItem here.
        /// </summary>
        public Action<int> _onClick;

        public int Index { get; private set; }

        public DropDownItemContext()
        {
        }

        public void Set(Params data)
        {
            _onClick = data.ClickCallback;
            Selected.Set(data.Selected);
            // Localization is done once here, so the stored text does not follow later language
            // changes unless Set runs again.
            TextValue.Set(!data.UseLocalization ? data.Value : Localizer.Instance.Localize(data.Value));
            Index = data.Index;
        }

        public void OnClickCallback()
        {
            // Marks itself selected before the callback; with DropDownContext as owner, its
            // selection pass then resets every item's flag, including this one.
            Selected.Set(true);
            if (_onClick != null)
                _onClick(Index);
        }

        public struct Params
        {
            public string Value;
            public int Index;
            public bool UseLocalization;
            public bool Selected;
            public Action<int> ClickCallback;
        }
    }
}
