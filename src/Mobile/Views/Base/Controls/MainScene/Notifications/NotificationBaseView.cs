/*
 * Shows the main scene's queued notifications one at a time as a popup cycle.
 * TryDequeueNotification checks rules and state, and StartAppearAnimation opens the popup.
 * OnAnimationFinished reports the end of each animation. The notification is then dequeued and
 * shown for DisplayDuration seconds, after which Disappear and the close handler hide it and try
 * the next one a frame later. NotificationState tracks the phase through None, Opening, Display
 * and Closing, updated one frame late by a coroutine. ViewState records whether a subclass has
 * bound the view, and subclasses choose the layer and when Bind and Unbind run.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.NotificationPopup;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.Views.Base.Misc;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Notifications
{
	/// <summary>
	/// Базовый Юнити компонент для оповещения об уведомлениях на основном экране
	/// </summary>
	public abstract class NotificationBaseView : BaseView, ILayerStateListener
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Пропускать все уведомления без отображения
		/// </summary>
		public bool SkipNotifications;
        /// <summary>
        /// When false, content is only ever switched on and stays active while the popup hides.
        /// When true, content is also switched off.
        /// </summary>
        public bool DisableContent;
		/// <summary>
		/// Компонент анимации отображения уведомления
		/// </summary>
		public NotificationBaseTween Tween;
		/// <summary>
		/// Объект с графическими данными об уведомлениях
		/// </summary>
		public GameObject Popup;
		/// <summary>
		/// Объект с основными данными об уведомлениях
		/// </summary>
		public GameObject Content;

		/// <summary>
		/// Длительность открытого состояния уведомления
		/// </summary>
		public int DisplayDuration = 4;

		[NonSerialized]
        private bool _isInited;

        private NotificationDisplayState _notificationState;
	    public NotificationsContext Context { get; private set; }
	    /// <summary>
	    /// SubscribeView sets this to Enabled and UnSubscribeView to Disabled. When Disabled,
	    /// closing finishes at once and no next notification is tried.
	    /// </summary>
	    protected NotificationViewState ViewState;
        
        public sealed override bool HoldsContext
	    {
	        get { return false; }
	    }

        /// <summary>
        /// Состояние уведомления
        /// </summary>
        private NotificationDisplayState NotificationState
        {
            get { return _notificationState; }
            set
            {
                // Assigning the same phase again raises nothing. OnStateChanged receives the phase
                // cast to int.
                if (_notificationState == value)
                {
                    return;
                }
                _notificationState = value;
                if (OnStateChanged != null)
                {
                    OnStateChanged((int) value);
                }
            }
        }

        /// <summary>
        /// Событие возникает при изменении состояния уведомления
        /// </summary>
        public event Action<int> OnStateChanged;

        public abstract bool IsOnLayer(LayerId layerId);
        public abstract void Bind();
        public abstract void Unbind();

        protected sealed override void Awake()
        {
            // This class's Context hides BaseView's, so the notifications context is written to
            // both before base.Awake runs.
            var viewModel = AppViewModel<MainSceneManager>.Impl.Context.Notifications;
            Context = viewModel;
            base.Context = viewModel;
            base.Awake();
            AppViewModel.Layers.SubscribeOnLayersStateChange(this);
        }

        protected override void OnDestroy()
        {
            AppViewModel.Layers.UnsubscribeOnLayersStateChange(this);
            base.OnDestroy();
        }

	    protected void Start()
		{
			if (!_isInited)
			{
				Init();
			}
		}

		private void Init()
		{
            if (_isInited)
            {
                return;
            }
            
            // Popup and Content are required, and Start throws when either is missing. Tween is
            // optional and is only logged.
            if (Popup == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup is not set");
			}
            
            if (Content == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup content is not set");
			}
            
            if (Tween == null)
            {
                Log.Debug("NotificationBaseView: Tween was not set");
            }

			_isInited = true;
		}
		
        protected void SubscribeView()
        {
            // The auto-first-opening hook is attached only if the main scene manager is already
            // initialized. When it is, a change in those conditions retries the queue.
            if (AppViewModel<MainSceneManager>.Impl.IsInitialized)
            {
                AppViewModel<MainSceneManager>.Impl.Context.AutoFirstOpening.ConditionsSatisfied.OnChange += TryDequeueNotification;
            }
            Context.OnNotificationAdded += TryDequeueNotification;
            Context.OnClose += Close;

            if (Tween != null)
            {
                Tween.Swiped += Close;    
            }
            // Each subscription starts from an idle, enabled view, which lets
            // TryDequeueNotification pass its phase check.
            NotificationState = NotificationDisplayState.None;
            ViewState = NotificationViewState.Enabled;
        }		
		
        protected void UnSubscribeView()
        {
            if (AppViewModel<MainSceneManager>.Impl.IsInitialized)
            {
                AppViewModel<MainSceneManager>.Impl.Context.AutoFirstOpening.ConditionsSatisfied.OnChange -= TryDequeueNotification;
            }
            if (Content != null)
            {
                Context.OnNotificationAdded -= TryDequeueNotification;
                Context.OnClose -= Close;
            }
            ViewState = NotificationViewState.Disabled;
        }
		
		private void StartAppearAnimation()
		{
            NotificationOpened();
			Popup.SetActive(true);

			// Content stays hidden during the open animation, and the Opening phase is set a frame
			// later.
			SetContentActivityState(false, NotificationDisplayState.Opening);
		}
		
	    private IEnumerator StartDisappearAnimation()
		{
			// The notification leaves the context queue when display starts, not when it closes.
			// StopAllCoroutines in Close cancels the remaining wait.
			Context.DequeueNotification();
			yield return new WaitForSeconds(DisplayDuration);
            Disappear();
        }

        private void Disappear()
        {
			SetContentActivityState(false, NotificationDisplayState.Closing);
            
            // For a disabled view, the close handler runs at once instead of waiting for
            // OnAnimationFinished.
            if (ViewState == NotificationViewState.Disabled)
            {
                OnCloseAnimationFinished();
            }
		}

		public void OnAnimationFinished()
		{
			// Any phase other than Closing, including None or Display, is treated as the end of
			// the open animation.
			if (NotificationState == NotificationDisplayState.Closing)
			{
				OnCloseAnimationFinished();
			}
			else
			{
				OnOpenAnimationFinished();
			}
		}
		
		private void OnOpenAnimationFinished()
		{
			SetContentActivityState(true, NotificationDisplayState.Display);
			StartCoroutine(StartDisappearAnimation());
		}

		private void OnCloseAnimationFinished()
		{
            NotificationClosed();
			Popup.SetActive(false);
			SetContentActivityState(false, NotificationDisplayState.None);
            
            // After Unbind the cycle stops here. Otherwise the next queued notification is tried a
            // frame later.
            if (ViewState == NotificationViewState.Disabled)
            {
                return;
            }
            
            StartCoroutine(DelayTryDequeueNotification());
		}

        protected IEnumerator DelayTryDequeueNotification()
		{
			yield return null;
			TryDequeueNotification();
		}

		private IEnumerator DelayClose()
		{
			yield return null;
			Close(true);
		}

		public void CloseExternally()
		{
			Close(true);
		}

		private void TryDequeueNotification()
		{
			// If the shown notification is in an interruptible phase and the context allows
			// interruption, it is closed next frame instead. Its close handler then retries the
			// queue.
			if (NotificationHelper.DisplayStatesForInterruption.Contains(NotificationState)
				&& Context.DisplayMode == NotificationDisplayMode.InterruptionAllowed)
			{
				StartCoroutine(DelayClose());
				return;
			}
			    
			// The global skip flag, or UINotificationRules rejecting the current type, discards
			// the whole queue rather than just the first item.
			if (SkipNotifications || (SingletonBehavior<UINotificationRules>.Instance != null
				&& !SingletonBehavior<UINotificationRules>.Instance.CheckIsNotificationAllowed(Context.CurrentNotificationTypeId)))
			{
                Context.SkipAllNotifications();
				return;
			}

            var needDisplay = CheckNeedToDisplayNotification();
			if (!needDisplay)
			{
				return;
			}

			if (!Context.PeekNotification())
			{
				return;
			}
			
		    // Failing either daily-quest check drops only the head notification, and nothing is
		    // shown on this attempt.
		    var needToSkip = CheckNeedToSkipNotification();
			if (needToSkip)
			{
				Context.SkipFirstNotification();
                return;
			}

            StartAppearAnimation();
		}

		private bool CheckNeedToDisplayNotification()
		{
		    var appViewModel = AppViewModel<MainSceneManager>.Impl;
			if (appViewModel.Context == null
                || (!(bool)appViewModel.Context.AutoFirstOpening.ConditionsSatisfied))
			{
				return false;
			}

			// Any phase other than None means a notification is already in its cycle, which keeps
			// at most one on screen.
			if (NotificationState != NotificationDisplayState.None)
			{
				return false;
			}

			return true;
		}

		private static bool CheckNeedToSkipNotification()
		{
			if (!NotificationsContext.CheckDailyQuestCompletedDisplay())
			{
				return true;
			}

			if (!NotificationsContext.CheckDailyQuestAwardDisplay())
			{
				return true;
			}
			return false;
		}

        private void SetContentActivityState(bool value, NotificationDisplayState? displayState)
        {
			if (Content != null)
			{
			    if (value || DisableContent)
			    {
                    Content.SetActive(value);
			    }
			}
            // StartCoroutine cannot run on an inactive object, so then only the content changes
            // and the phase stays as it was.
            if (displayState != null && gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(SetNotificationState(displayState.Value));
            }
        }

	    private IEnumerator SetNotificationState(NotificationDisplayState displayState)
	    {
            //Поскольку на ивенте закрытия окна мы хотим выключить его активность, нам необходимо сохранить переменную стейта для корректной проверки анимации отключения окна
            //Ставим задержку в один кадр, чтобы перед отключением взять значение стейта
	        yield return null;
	        NotificationState = displayState;
	    }

        /// <summary>
        /// Событие об открытии окна
        /// </summary>
        protected virtual void NotificationOpened()
        { }

        /// <summary>
        /// Событие о закрытии окна
        /// </summary>
        protected virtual void NotificationClosed()
        { }
        
        private void Close()
        {
            Close(true);
        }

        protected void Close(bool isManualAction)
        {
			// Calls made while Closing are ignored. An Opening notification is switched to Display
			// at once. Then all pending timers and delayed steps are stopped and the close
			// animation starts.
			switch (NotificationState)
			{
				case NotificationDisplayState.Closing:
					return;
				case NotificationDisplayState.Opening:
					NotificationState = NotificationDisplayState.Display;
					break;
			}
            StopAllCoroutines();
            Disappear();
        }
	}
}
