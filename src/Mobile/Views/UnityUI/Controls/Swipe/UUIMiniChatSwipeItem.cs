/*
 * Ties one mini chat item to a UUIMultiSwipeMoveController and to the chat's current tab. A swipe
 * on the controller sets CurrentTab from the controller's selected item. A change of CurrentTab
 * makes the item whose tab matches ask the controller to activate it. Start throws if the receiver
 * is not that controller or the item's context is not a BottomChatItemContext.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Common.Swipe;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Swipe
{
	public class UUIMiniChatSwipeItem : UUIDragHandler
	{
		private ChatTab _currentTab;
		private UUIMultiSwipeMoveController _controller;

		protected override void StartImpl()
		{
			base.StartImpl();

			_controller = IReceiver as UUIMultiSwipeMoveController;

			if (_controller == null)
			{
				throw new Exception("MultiSwipeMoveController not found.");
			}

			var context = GetComponent<DataContext>().Context as BottomChatItemContext;

			if (context != null)
			{
				_currentTab = context.Tab;
			}
			else
			{
				throw new Exception("Context not found.");
			}

			_controller.Swiped += SetActualChatTabBySwipe;

			AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange +=
				RefreshCurrentChatTab;

			RefreshCurrentChatTab();
		}

		protected  void OnEnable()
		{
			// Before StartImpl has run there is no controller, so the first refresh happens in
			// Start.
			if (_controller == null)
			{
				return;
			}

			RefreshCurrentChatTab();
		}

		protected void OnDestroy()
		{
			// The unsubscribe is skipped when the scene manager is no longer initialized.
			if (AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.IsInitialized)
			    AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.Context.Chat.CurrentTab.OnChange -=
				    RefreshCurrentChatTab;

			if (_controller != null)
			{
				_controller.Swiped -= SetActualChatTabBySwipe;
			}
		}

		private void SetActualChatTabBySwipe(UUISwipeController.Directions direction)
		{
			AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.Context.Chat.CurrentTab.Set((ChatTab) _controller.SelectedItem);
		}

		private void RefreshCurrentChatTab()
		{
			// Only the item for the current tab acts; all other items return here.
			if (_currentTab != (ChatTab) AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.Context.Chat.CurrentTab)
			{
				return;
			}

			int index;

			// The element index comes from the GameObject's name; a name that is not a whole
			// number does nothing.
			if (int.TryParse(name, out index))
			{
				_controller.SetActiveElement(index);
			}
		}
	}
}
