/*
 * Base for a slide-out action panel whose tabs and tab buttons are chosen by one shared index. The
 * panel opens and closes through IsOpened, which hands the work to UpdateState and the derived
 * tween code. Setup runs once, on Start or on the first UpdateState, whichever comes first. It
 * subscribes to main scene context changes, the global map mode, the map position input and camera
 * presses, and any of these closes the panel. Disabling the object, or DisableGently, closes the
 * panel at once and clears the selection, and OnDestroy removes the context and sector camera
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls
{
    public abstract class ActionPanelBase<T> : BaseView<T>, IGentlyDisabler, IActionPanel where T : IContext, new()
    {
        /// <summary>
        /// Buttons and Tabs are matched by index: SelectTabWithIndex uses the same index for both,
        /// and either list may be shorter than the other.
        /// </summary>
        public List<GameObject> Buttons;
        public List<GameObject> Tabs;

        /// <summary>
        /// Keeps the last index that actually selected something. Closing selects -1 but leaves
        /// this value unchanged.
        /// </summary>
        protected int LastSelectedIntex;

        private GameObject _selectedTab;
        private BaseTabButton _selectedButton;
        public event Action<bool> OnStateChanged;
        private bool _isInited;
        private bool _isOpened;

        /// <summary>
        /// -1 means no tab is selected. This is also the value that closing the panel selects.
        /// </summary>
        protected int SelectedIndex = -1;

        public bool IsOpened
        {
            get { return _isOpened; }
            set
            {
                // Before setup only the flag is stored. No tweens run, and InitIfNeed does not
                // replay the stored value later.
                if (!_isInited)
                {
                    _isOpened = value;
                    return;
                }
                // Skipping an unchanged value keeps repeated ClosePanel calls from several events
                // from rerunning the close tween.
                if (_isOpened == value)
                {
                    return;
                }
                UpdateState(value, false);
            }
        }

        protected virtual void Start()
        {
            InitIfNeed();
        }

        protected override void OnDisabled()
        {
            // Closes immediately, with no animation, and deselects the current tab whenever the
            // view is disabled.
            UpdateState(false, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unsubscribe();
        }

        protected virtual void InitComponents()
        {
            InitPanels();
            InitButtons();
        }

        protected abstract void InitButtons();

        /// <summary>
        /// Hides every tab at setup, so that afterwards only the selected tab is ever active.
        /// </summary>
        private void InitPanels()
        {
            foreach (var tab in Tabs)
            {
                tab.SetActive(false);
            }
        }

        /// <summary>
        /// When the sector module is not there yet, the view waits for OnSectorChanged. When the
        /// map module is missing, OnMapChanged leads to OnSectorActiveChange, which closes the
        /// panel and hooks up the map cameras. _isInited is set only after all of this, so a second
        /// call returns early.
        /// </summary>
        private void InitIfNeed()
        {
            if (_isInited)
            {
                return;
            }
            InitComponents();
            AppViewModel<MainSceneManager>.Impl.Context.SectorActive.OnChange += OnSectorActiveChange;
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.GlobalMapMode.OnChange += ClosePanel;
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange += ClosePanel;
            if (MainSceneView.Modules.Sector == null)
            {
                MainSceneView.Modules.OnSectorChanged += SubscribeOnSectorCamera;
            }
            else
            {
                SubscribeOnSectorCamera();
            }
            if (MainSceneView.Modules.Map == null)
            {
                MainSceneView.Modules.OnMapChanged += OnSectorActiveChange;
            }
            else
            {
                SubscribeCamera(MainSceneView.Modules.Map.SimpleViewController.View);
                SubscribeCamera(MainSceneView.Modules.Map.TowersViewController.View);
            }
            _isInited = true;
        }

        /// <summary>
        /// InitIfNeed comes first, so opening before Start still subscribes. The flag is set before
        /// the tweens run, and closing also deselects. This method does not raise OnStateChanged.
        /// </summary>
        protected virtual void UpdateState(bool open, bool immediate)
        {
            InitIfNeed();
            _isOpened = open;
            RunTweeners(open, immediate);
            if (!open)
            {
                SelectTabWithIndex(-1);
            }
        }

        protected abstract void InitTweens();
        protected abstract void RunTweeners(bool isOpen, bool isImmediate);

        /// <summary>
        /// Example: SelectedIndex is 0, Tabs has 3 entries and Buttons has 2, and the call asks for
        /// index 2. Tab 0 is hidden and its button deselected, then Tabs[2] is shown. Buttons.Count
        /// is not above 2, so no button is selected. LastSelectedIntex becomes 2. An index that is
        /// out of range for both lists only clears the old selection, yet SelectedIndex still takes
        /// that value.
        /// </summary>
        protected void SelectTabWithIndex(int index)
        {
            if (SelectedIndex == index)
            {
                return;
            }
            if (_selectedTab != null)
            {
                _selectedTab.SetActive(false);
            }
            if (_selectedButton != null)
            {
                _selectedButton.IsSelected = false;
            }
            if (index > -1)
            {
                if (index < Tabs.Count || index < Buttons.Count)
                {
                    if (Tabs.Count > index)
                    {
                        _selectedTab = Tabs[index];
                        _selectedTab.SetActive(true);
                    }
                    if (Buttons.Count > index)
                    {
                        _selectedButton = Buttons[index].GetComponent<BaseTabButton>();
                        if (_selectedButton != null)
                        {
                            _selectedButton.IsSelected = true;
                        }
                    }
                    LastSelectedIntex = index;
                }
            }
            SelectedIndex = index;
        }

        /// <summary>
        /// Runs only when the panel is about to open, so that the map position input and other map
        /// info close first.
        /// </summary>
        protected void HideGlobalMapCalc()
        {
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
            AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.HideOtherInfo();
        }

        private void OnSectorActiveChange()
        {
            ClosePanel();
            var mapView = MainSceneView.Modules.Map;
            if (mapView == null)
            {
                return;
            }
            SubscribeCamera(mapView.SimpleViewController.View);
            SubscribeCamera(mapView.TowersViewController.View);
        }

        /// <summary>
        /// Removing the handler before adding it keeps ClosePanel from being attached twice when
        /// this is called on every sector or map change.
        /// </summary>
        private void SubscribeCamera(IDraggableCamera dragCamera)
        {
            if (dragCamera == null)
            {
                return;
            }
            dragCamera.OnCameraPressed -= ClosePanel;
            dragCamera.OnCameraPressed += ClosePanel;
        }

        private static IDraggableCamera GetDragCamera()
        {
            if (MainSceneView.Modules.Sector == null)
            {
                return null;
            }
            return MainSceneView.Modules.Sector.DragCamera;
        }

        /// <summary>
        /// The handler drops its OnSectorChanged subscription only once a drag camera exists. Until
        /// then it keeps waiting for later sector changes.
        /// </summary>
        private void SubscribeOnSectorCamera()
        {
            var dragCamera = GetDragCamera();
            if (dragCamera == null)
            {
                return;
            }
            dragCamera.OnCameraPressed += ClosePanel;
            MainSceneView.Modules.OnSectorChanged -= SubscribeOnSectorCamera;
        }

        private void Unsubscribe()
        {
            var dragCamera = GetDragCamera();
            if (dragCamera != null)
            {
                dragCamera.OnCameraPressed -= ClosePanel;
            }
            // The main scene context may be gone during teardown. In that case only the sector
            // camera handler is removed.
            var mainSceneContext = AppViewModel<MainSceneManager>.Impl.TryGetContext();
            if (mainSceneContext == null)
            {
                return;
            }
            mainSceneContext.SectorActive.OnChange -= OnSectorActiveChange;
            mainSceneContext.GlobalMap.GlobalMapMode.OnChange -= ClosePanel;
            mainSceneContext.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange -= ClosePanel;
        }

        /// <summary>
        /// Toggles the panel. Map position input and other map info are hidden only on the opening
        /// path.
        /// </summary>
        protected void OnActionPanelButtonClick()
        {
            if (!IsOpened)
            {
                HideGlobalMapCalc();
            }
            IsOpened = !IsOpened;
        }

        protected void ClosePanel()
        {
            IsOpened = false;
        }

        /// <summary>
        /// Raises OnStateChanged with the given state. The open and close path above never calls
        /// it.
        /// </summary>
        public void InvokeOnStateChanged(bool opened)
        {
            OnStateChanged(opened);
        }

        public bool GentlyDisabled { get; private set; }

        /// <summary>
        /// Re-enables only the context. The panel stays closed until something opens it.
        /// </summary>
        public void EnableGently()
        {
            if (!GentlyDisabled)
            {
                return;
            }
            GentlyDisabled = false;
            Context.Enable();
        }

        /// <summary>
        /// The panel is closed immediately before the context is disabled. The GentlyDisabled check
        /// makes repeated calls do nothing.
        /// </summary>
        public void DisableGently()
        {
            if (GentlyDisabled)
            {
                return;
            }
            GentlyDisabled = true;
            UpdateState(false, true);
            Context.Disable();
        }
    }
}
