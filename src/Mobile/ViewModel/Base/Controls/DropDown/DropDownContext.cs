/*
 * Backs a drop-down control: a list of item contexts built from strings, a formatted label for the
 * chosen item, and an open/closed flag. Either Set overload fills DropDownList, skips empty
 * strings and gives every item OnSelectItem as its click callback. Selection always goes through
 * SetIndexImpl, which resolves the index against the built items and updates CurrValue. A pass
 * then sets each item's Selected flag to match _index. On enable the stored default or current
 * index is reapplied, and on disable the list is closed.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Dependencies.Utility;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Controls.DropDown
{
    public class DropDownContext : SimpleContext
    {
        /// <summary>
        /// Raised only after a click-driven selection through OnSelectItem, never by Index,
        /// SetIndex or Set.
        /// </summary>
        public event Action OnItemSelected;

        /// <summary>
        /// Index of the selected item, compared with each item's Index (source position or
        /// dictionary key), not its position in DropDownList.
        /// </summary>
        private int _index;
        /// <summary>
        /// Index given to the last Set call; OnEnabled reselects it when _useIndexAsDefault is
        /// true, so re-enabling resets the choice.
        /// </summary>
        private int _defaultIndex;
        private bool _useIndexAsDefault;

        /// <summary>
        /// Passed with the chosen item's text when CurrValue is written; the parameterless
        /// constructor passes "{0}".
        /// </summary>
        private readonly string _format;
        /// <summary>
        /// Chooses between SetFormat and SetLocalizedValue for CurrValue; separate from the
        /// per-call useLocalization flag, which localizes item texts.
        /// </summary>
        private readonly bool _useLocalize;

        public readonly ContextList<DropDownItemContext> DropDownList = new ContextList<DropDownItemContext>();
        public readonly StringProperty CurrValue = new StringProperty();
        public readonly BoolProperty DropDownVisibility = new BoolProperty();

        public DropDownContext() : this("{0}")
        {
        }

        public DropDownContext(string format, bool useLocalize = false)
        {
            _format = format;
            _useLocalize = useLocalize;
        }

        public virtual int Index
        {
            get { return _index; }
            // Setting goes through SelectItem without fallback, so an index with no matching item
            // changes _index but not the label.
            set { SelectItem(value); }
        }

        public virtual void SetIndex(int index)
        {
            SelectItem(index);
        }

        public virtual void Set(SmartIEnumerable<string> dropDownItems, int index = 0, bool useLocalization = true, bool useIndexAsDefault = true)
        {
            // Called before IsNull and Count are read; a null or empty source returns early and
            // leaves the current list and selection untouched.
            dropDownItems.ForceIfNotCasted();
            if (dropDownItems.IsNull || dropDownItems.Count == 0)
			    return;

            _defaultIndex = index;
            _useIndexAsDefault = useIndexAsDefault;
            // Items are built with Selected compared against the previous _index, which is why the
            // flags are refreshed after SetIndexImpl below.
            DropDownList.Set(GetItems(dropDownItems, useLocalization));
            // Falls back to the first item when the requested index was filtered out. Item
            // Selected flags are then refreshed to match the applied index.
            SetIndexImpl(_defaultIndex, true);
            foreach (var dropDownItemContext in DropDownList)
            {
                dropDownItemContext.Selected.Set(dropDownItemContext.Index == _index);
            }
        }
        
        public void Set(SortedDictionary<int, string> dropDownItems, int index = 0, bool useLocalization = true, bool useIndexAsDefault = true)
        {
            // Same flow as the string overload, including the first-item fallback, but each item's
            // Index is the dictionary key, so keys 5 and 9 give items with Index 5 and 9.
            if (dropDownItems == null || dropDownItems.Count == 0)
                return;

            _defaultIndex = index;
            _useIndexAsDefault = useIndexAsDefault;
            DropDownList.Set(GetItems(dropDownItems, useLocalization));
            SetIndexImpl(_defaultIndex, true);
            foreach (var dropDownItemContext in DropDownList)
            {
                dropDownItemContext.Selected.Set(dropDownItemContext.Index == _index);
            }
        }

        protected override void OnEnabled()
        {
            // No fallback here: if the index no longer matches an item, the label stays as it was.
            SelectItem(!_useIndexAsDefault ? _index : _defaultIndex);
        }

        protected override void OnDisabled()
        {
            DropDownVisibility.Set(false);
        }
        
        private IEnumerable<DropDownItemContext.Params> GetItems(SmartIEnumerable<string> dropDownItems, bool useLocalization)
        {
            // i counts every source entry, including skipped empty ones, so indices keep their
            // source positions: ["a", "", "c"] yields items with Index 0 and 2.
            for (var i = 0; i < dropDownItems.Count; i++)
            {
                var dropDownItem = dropDownItems[i];
                if (!string.IsNullOrEmpty(dropDownItem))
                    yield return GetNewItem(i, dropDownItem, useLocalization);
            }
        }
        
        private IEnumerable<DropDownItemContext.Params> GetItems(IEnumerable<KeyValuePair<int, string>> dropDownItems, bool useLocalization)
        {
            foreach (var kvp in dropDownItems)
            {
                if (!string.IsNullOrEmpty(kvp.Value))
                    yield return GetNewItem(kvp.Key, kvp.Value, useLocalization);
            }
        }

        private DropDownItemContext.Params GetNewItem(int index, string value, bool useLocalization)
        {
            // Every item gets OnSelectItem as its click callback, which is how item clicks reach
            // this context.
            return new DropDownItemContext.Params
            {
                Value = value,
                Index = index,
                UseLocalization = useLocalization,
                Selected = _index == index,
                ClickCallback = OnSelectItem,
            };                
        }

        private void SetIndexImpl(int index, bool useFirstAvailable = false)
        {
            // With no items there is nothing to resolve, so _index is left as it was.
            if (DropDownList.Count == 0)
            {
                return;
            }
            
            // Looks up by item Index, not list position; with useFirstAvailable a miss falls back
            // to the first built item.
            var item = DropDownList.List.FirstOrDefault(i => i.Index == index) ??
                (useFirstAvailable ? DropDownList.List.FirstOrDefault() : null);

            // _index takes the requested value even when nothing matches; the label and visibility
            // are then left unchanged.
            _index = index;
            if (item == null)
                return;
            // After a fallback, _index becomes the first item's Index, e.g. requesting 1 from
            // items 0 and 2 selects 0.
            _index = item.Index;
            if (!_useLocalize)
            {
                CurrValue.SetFormat(_format, item.TextValue.Value);
            }
            else
            {
                CurrValue.SetLocalizedValue(_format, item.TextValue.Value);
            }

            // A successful selection also closes the list.
            DropDownVisibility.Set(false);
        }

        private void SelectItem(int index)
        {
            SetIndexImpl(index);
            foreach (var dropDownItemContext in DropDownList)
            {
                dropDownItemContext.Selected.Set(dropDownItemContext.Index == _index);
            }
        }

        public void OnOpenClick()
        {
            // Toggles the list open or closed.
            DropDownVisibility.Set(!DropDownVisibility);
        }
        
        public void OnSelectItem(int index)
        {
            // Selection runs before the event, so handlers see the updated Index and CurrValue.
            SelectItem(index);
            if (OnItemSelected != null)
                OnItemSelected();
        }
    }
}
