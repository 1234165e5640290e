/*
 * Owns at most one wizard popup on the Wizard layer, plus a flag telling whether it is open. Open
 * and Close defer OpenSync and CloseSync to the next frame. OpenSync builds the popup on first
 * use: it loads a prefab from Resources, adds it to the layer, finds its IPopup component, opens
 * it with the step state and raises UIStateChanged. CloseSync clears the flag, closes and destroys
 * the instance and raises UIStateChanged with null. Scene unloading and memory warnings destroy
 * the instance and clear the flag.
 */
using System;
using System.Runtime.CompilerServices;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    public class WizardPopupManager
    {
        #region Private Constants

        private const LayerId TargetLayer = LayerId.Wizard;

        #endregion

        #region Private Members

        /// <summary>
        /// Null while no popup exists; Create reuses a non-null instance instead of building a
        /// second one, and DestroyPopup sets it back to null.
        /// </summary>
        protected PopupManager.PopupState CurrentPopupInstance;

        private readonly BoolProperty _popupOpened = new BoolProperty();

        #endregion

        #region Public Events

        /// <summary>
        /// Listeners receive the state being shown, or null once CloseSync has run.
        /// </summary>
        public event Action<WizardStepUIState> UIStateChanged;

        #endregion

        #region Public Properties

        public ReadProperty<bool> PopupOpened
        {
            get { return _popupOpened; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Base folder handed to Resources.Load through BuildPrefabPath; a subclass can override it
        /// to load popups from another folder.
        /// </summary>
        protected virtual string PrefabPath { get { return "Prefabs/Popups/"; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// A memory warning is handled the same way as a scene unload: the popup is destroyed and
        /// the open flag cleared.
        /// </summary>
        public WizardPopupManager()
        {
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnSceneUnloading;
        }

        public void Open(WizardStepUIState state)
        {
            // OpenSync runs on the next frame with this same state object.
            AppViewModel.CallOnNextFrame<WizardStepUIState>(OpenSync, state, "WizardPopup.Open");
        }

        public void Close()
        {
            AppViewModel.CallOnNextFrame(CloseSync, "WizardPopup.Close");
        }

        public void OpenSync(WizardStepUIState state)
        {
            if (!Create())
            {
                return;
            }

            if (CurrentPopupInstance.Popup == null)
            {
                return;
            }

            CurrentPopupInstance.Popup.Open(state, CloseCallback);

            if (UIStateChanged != null)
            {
                UIStateChanged(state);
            }
        }

        /// <summary>
        /// Builds an instance only when none exists, so repeated opens reuse one popup. Load or
        /// instantiate failures surface as InvalidOperationException from the overload below.
        /// </summary>
        protected bool Create()
        {
            if (CurrentPopupInstance == null)
            {
                CurrentPopupInstance = Create(PopupType.WizardPopup);
            }

            if (CurrentPopupInstance == null)
            {
                return false;
            }

            _popupOpened.Set(true);
            return true;
        }

        public void CloseSync()
        {
            // The flag is cleared and listeners are notified even when no instance exists.
            _popupOpened.Set(false);
            
            if (CurrentPopupInstance != null)
            {
                CurrentPopupInstance.Popup.Close();
                DestroyPopup();
            }

            if (UIStateChanged != null)
            {
                UIStateChanged(null);
            }
        }

        /// <summary>
        /// Passed to the popup in OpenSync; sync chooses between closing now and deferring the
        /// close to the next frame.
        /// </summary>
        protected void CloseCallback(PopupType type, bool sync)
        {
            if (sync)
            {
                CloseSync();
            }
            else
            {
                Close();
            }
        }

        #endregion

        #region Private Methods

        private void OnSceneUnloading()
        {
            DestroyPopup();
            _popupOpened.Set(false);
        }

        private PopupManager.PopupState Create(PopupType type)
        {
            var prefab = LoadPrefab(type);

            var instance = AppViewModel.Layers.AddObject(TargetLayer, prefab, false);

            if (instance == null)
            {
                throw new InvalidOperationException("Cannot instantiate Popup " + type);
            }

            var popup = (Core.ViewModel.Common.Navigation.IPopup)instance.GetComponent(typeof(Core.ViewModel.Common.Navigation.IPopup));
            if (popup == null)
            {
                throw new InvalidOperationException("Cannot find IPopup component for " + type);
            }

            // Attaching only after the instance and its IPopup are found pairs with the
            // DetachElementFromLayer call in DestroyPopup.
            AppViewModel.Layers.AttachElementToLayer(TargetLayer);

            return new PopupManager.PopupState { Instance = instance, Popup = popup };
        }

        private GameObject LoadPrefab(PopupType type)
        {
            var path = BuildPrefabPath(type);

            var prefab = Resources.Load<GameObject>(path);

            if (prefab == null)
            {
                throw new InvalidOperationException(string.Format("Cannot load {0} prefab: {1}", type, path));
            }

            return prefab;
        }

        /// <summary>
        /// Underscores become folder separators. PopupType.WizardPopup loads
        /// "Prefabs/Popups/WizardPopup", and a type named A_B would load "Prefabs/Popups/A/B".
        /// </summary>
        private string BuildPrefabPath(PopupType type)
        {
            return PrefabPath + type.ToString().Replace("_", "/");
        }

        public void DestroyPopup()
        {
            if (CurrentPopupInstance == null)
            {
                return;
            }

            var instance = CurrentPopupInstance.Instance;

            // Unity's implicit bool is false for a destroyed object, so an instance already
            // destroyed elsewhere is only forgotten, without calling Destroy or detaching from the
            // layer.
            if (!instance)
            {
                CurrentPopupInstance = null;
                return;
            }

            // Unity defers the actual destruction to the end of the frame, while the layer detach
            // below happens at once.
            UnityEngine.Object.Destroy(instance);
            AppViewModel.Layers.DetachElementFromLayer(TargetLayer);

            CurrentPopupInstance = null;
        }

        #endregion
    }
}
