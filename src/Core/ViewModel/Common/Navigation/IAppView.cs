/*
 * Navigation contracts for the app view. IAppView reports HD mode and video support and the
 * current scene, switches scenes after a delay in seconds and then calls onLoaded, and initialises
 * the localizer from key-value pairs. It also exposes managers for forms, popups, alerts, error
 * alerts, bundles, dialogs and the map helper. Popups, Alerts and ErrorAlerts all have the
 * IPopupManager type, so they accept the same calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.GlobalEvents;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Map;
using Assets.Core.ViewModel.Common.Misc;
using UnityEngine;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IAppView
    {
        bool IsHdModeSupported { get; }
        bool IsHdModeSwitchable { get; }
        bool IsHdModeEnabled { get; }
        bool IsVideoAvailable { get; }
        
        SceneId CurrentScene { get; }

        void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded);

        void InitLocalizer(Dictionary<string, string> initialKeysValues);

        IFormManager Forms { get; }
        IPopupManager Popups { get; }
        IPopupManager Alerts { get; }
        IPopupManager ErrorAlerts { get; }
        IBundleManager Bundles { get; }
        IDialogManager Dialogs { get; }
        IMapHelper MapHelper { get; }
    }

    /// <summary>
    /// Only the message argument of OpenMessageBox is required. A call with just a message uses the
    /// defaults: an Ok button, a cancelable box, no callback, default texts and title, and a red
    /// first button.
    /// </summary>
    public interface IDialogManager
    {
        void OpenMessageBox(string message, 
            DialogResult buttons = DialogResult.Ok, 
            bool isCancelable = true, 
            Action<DialogResult> callback = null,
            string secondButtonText = null,
            string firstButtonText = null, 
            bool isTextDirty = false,
            EButtonColor firstEButtonColor = EButtonColor.Red,
            string title = null);

        /// <summary>
        /// The two native overloads differ only in their button enum, and every parameter after
        /// message has a default. A call with just caption and message therefore matches both
        /// overloads, so callers pass buttons to choose one.
        /// </summary>
        void OpenNativeMessageBox(string caption, string message, DialogResult buttons = DialogResult.Ok,
                                  Action<DialogResult> onCloseCallback = null);

        void OpenNativeMessageBox(string caption, string message, ErrorDialogResult buttons = ErrorDialogResult.Yes,
                                  Action<ErrorDialogResult> onCloseCallback = null);
    }

    /// <summary>
    /// Bundle loading. Initialize and Uninitialize manage setup, SetLocale takes a culture, and
    /// Load reports to a progress event and can also load extra bundles. Progress is a float, and
    /// both events pass an Exception argument.
    /// </summary>
    public interface IBundleManager
    {
        event Action<Exception> RequiredDownloadingStarted;
        event Action<Exception> RequiredLoaded;
        float Progress { get; }

        void Initialize();
        void Uninitialize();
        void SetLocale(CultureInfo culture);
        void Load(GlobalEventGameLoadingProgress progressEvent, bool loadExtraBundles = false);
    }

    /// <summary>
    /// Form navigation over a chain of form states. It exposes the current and previous form, a
    /// count, and a BoolProperty that tracks whether the chain is open. OnFormStateChanged passes
    /// the form state it concerns.
    /// </summary>
    public interface IFormManager
    {
        event Action<IFormState> OnFormStateChanged;

        BoolProperty FormsChainOpened { get; }

        int FormsCount { get; }

        IEnumerable<IFormState> CurrentChain { get; }

        IFormState CurrentForm { get; }

        IFormState PreviousForm { get; }
        
        /// <summary>
        /// Each navigation call has a Sync twin that takes the same arguments; state is optional
        /// and defaults to null.
        /// </summary>
        void Open(FormType type, object state = null);
        void RemovePrevious();
        void OpenPrevious();

        void Close();
        void OpenSync(FormType type, object state = null);
        void RemovePreviousSync();
        void OpenPreviousSync();
        void CloseSync();
    }


    /// <summary>
    /// Popups are opened, closed and cancelled by PopupType, and Open and Close each have Sync
    /// twins. OpenedPopupType is nullable, and PopupChanged passes the popup state.
    /// </summary>
    public interface IPopupManager
    {
        event Action<IPopupState> PopupChanged;
        void Open(PopupType popupType, object state = null);
        void OpenSync(PopupType popupType, object state = null);

        void Close(PopupType popupType);
        void CloseSync(PopupType popupType);
        void CloseAllPopups();
        PopupType? OpenedPopupType { get; }

        void TryCancel(PopupType popupType);
    }
}
