/*
 * Links a list of button objects to a list of tab objects by index. On Awake, each button gets a
 * TabButtonBehaviour whose click selects its index, every tab is hidden, and StartIndex is
 * selected. Selecting deselects the previous button, hides the previous tab, shows the new tab and
 * marks the new button's BaseTabButton. OnSelectedIndexChanged is not raised for the initial
 * selection, because _isInited is set only after it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    [AddComponentMenu("Braredex/UI/Controls/Tab Manager Script")]
    public class TabManager : MonoBehaviour
    {
        #region Fields

        public List<GameObject> Buttons;

        public List<GameObject> Tabs;

        public int StartIndex;

        [NonSerialized]
        protected int _selectedIndex = -1;

        [NonSerialized]
        protected bool _isInited;

        [NonSerialized]
        protected GameObject _selectedTab;

        [NonSerialized]
        protected BaseTabButton _selectedButton;
        #endregion

        #region Events

        public event Action OnSelectedIndexChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Before Awake has run, the value only replaces StartIndex and takes effect at
        /// initialisation.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }

            set
            {
                if (!_isInited)
                {
                    StartIndex = value;
                    return;
                }

                SelectTabWithIndex(value);
            }
        }

        #endregion

        protected void Awake()
        {
            OnAwake();
        }

        /// <see cref="Awake"/>
        protected virtual void OnAwake()
        {
            for (var i = 0; i < Buttons.Count; ++i)
            {
                var button = Buttons[i];
                var boxCollider = button.GetComponent<BoxCollider>();
                // A button without a BoxCollider throws, aborting Awake before the tabs are hidden
                // and any tab is selected.
                if (boxCollider == null)
                {
                    throw new ArgumentException("GameObjects in TabManager::Buttons must contain BoxColider");
                }

                var tabButtonBehaviour = button.AddComponent<TabButtonBehaviour>();
                // The index is copied so each lambda captures its own value rather than the loop
                // variable.
                int tabIndex = i;
                tabButtonBehaviour.SetClickCallback(() => SelectTabWithIndex(tabIndex));
            }

            foreach (var tab in Tabs)
            {
                tab.SetActive(false);
            }

            SelectTabWithIndex(StartIndex);

            _isInited = true;
        }

        protected void SelectTabWithIndex(int index)
        {
            // Selecting the current index again changes nothing and raises no event.
            if (_selectedIndex == index)
            {
                return;
            }

            if (_selectedButton != null)
            {
                _selectedButton.IsSelected = false;
            }

            // A negative index deselects the previous button but leaves the previous tab visible,
            // then records the index.
            if (index > -1)
            {
                // The two lists may differ in length. Example: with 3 tabs and 2 buttons, index 2
                // shows tab 2 and skips the button part. An index past both lists shows nothing
                // but is still recorded.
                if (index < Tabs.Count || index < Buttons.Count)
                {
                    if (Tabs.Count > index)
                    {
                        var selectedTab = Tabs[index];
                        if (_selectedTab != selectedTab)
                        {
                            if (_selectedTab != null)
                            {
                                _selectedTab.SetActive(false);
                            }

                            _selectedTab = selectedTab;
                        }

                        if (_selectedTab != null)
                        {
                            _selectedTab.SetActive(true);
                        }
                    }

                    if (Buttons.Count > index)
                    {
                        // If the button has no BaseTabButton component, _selectedButton becomes
                        // null and nothing is marked selected.
                        _selectedButton = Buttons[index].GetComponent<BaseTabButton>();
                        if (_selectedButton != null)
                        {
                            _selectedButton.IsSelected = true;
                        }
                    }
                }
            }

            _selectedIndex = index;

            if (OnSelectedIndexChanged != null && _isInited)
            {
                OnSelectedIndexChanged();
            }
        }
    }
}
