/*
 * Shows a short preview of one chat tab's newest messages on the main scene, and opens the full
 * chat form on that tab when tapped. Set stores the tab and marks the context dirty. Refresh then
 * looks up the tab's room, takes at most the newest two messages and places them in Messages. It
 * shows a localized placeholder when that list is empty. Refresh runs again when the chat model
 * reports an update or the user's chat settings change.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
	using System;
	using System.Collections.Generic;
	using Core.Model;
	using Core.Model.Common.Localization;
	using Core.Model.Gameplay;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.Chat;
	using JetBrains.Annotations;
	using Managers;

	public class BottomChatItemContext: RefreshableContext, ISettableContext<ChatTab>
	{
		/// <summary>
		/// Upper bound on how many of the newest messages the preview shows.
		/// </summary>
		public const Int32 ChatItemsCount = 2;
		public readonly StringProperty                             Text = new StringProperty();
		public readonly ContextList<ChatFormItemContext> Messages = new ContextList<ChatFormItemContext>();

		public BottomChatItemContext()
		{
		}

		[CanBeNull]
		public ChatTab Tab { get; private set; }

		/// <summary>
		/// Only a real change of tab marks the context dirty, so setting the same tab again does
		/// not cause a refresh.
		/// </summary>
		public void Set(ChatTab value)
		{
			if (this.Tab == value) return;
			this.Tab = value;
			this.MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			this.Subscriber.Enable(AppModel.Chat.OnChatUpdated);
			this.Subscriber.Enable(user.ChatSettings.ChatChanged);
		}

		/// <summary>
		/// Messages is filled first because the placeholder text depends on its resulting count;
		/// when the list has items the text is cleared.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			var messages = GetMessages(this.Tab);
			this.Messages.Set(user, messages);

			this.Text.Set(this.Messages.Count == 0 ? this.GetTextForEmptyItem() : string.Empty);
		}

		[NotNull]
		private string GetTextForEmptyItem()
		{
			// Tabs without a case below keep the empty key.
			var key = string.Empty;

			switch (this.Tab)
			{
				// All three alliance tab variants share one placeholder key.
				case ChatTab.AllianceMain:
				case ChatTab.AllianceTrusted:
				case ChatTab.Alliance:
					key = "forms-chatForm-emptyAllianceChatMessage";
					break;
				case ChatTab.Global:
					key = "forms-chatForm-emptyGlobalChatMessage";
					break;
				case ChatTab.Regional:
					key = "forms-chatForm-emptyRegionalChatMessage";
					break;
			}

			return Localizer.Instance.Localize(key);
		}

		private static IEnumerable<ChatFormItemContext.State> GetMessages(ChatTab tab)
		{
			// The room and the alliance flag come from the main scene's chat view model, not from
			// the user guard passed to Refresh.
			var chat = AppViewModel<MainSceneManager>.Impl.Context.Chat;
			var room = chat.GetRoom(tab);
			var isAlliance = chat.IsAllianceChatTab(tab);

			if (room == null) return null;

			return EnumerateMessages(room.Messages, isAlliance, room.RoomId);
		}

		private static IEnumerable<ChatFormItemContext.State> EnumerateMessages(List<Core.Model.Gameplay.Chat.Data.ChatMessage> list, Boolean isAlliance, String roomId)
		{
			// Starts two messages before the end, clamped at zero: 5 messages yields indices 3 and
			// 4, and 1 message yields only index 0. Items are produced lazily, only as the caller
			// enumerates them.
			for (var i = System.Math.Max(0, list.Count - ChatItemsCount); i < list.Count; ++i)
			{
				yield return new ChatFormItemContext.State
				{
					IsAllianceMessage = isAlliance,
					Message = list[i],
					RoomId = roomId,
				};
			}
		}

		public void OnClick()
		{
			// The chat form's current tab is set before the form opens, so the form starts on this
			// preview's tab.
			AppViewModel<MainSceneManager>.Impl.Context.Chat.CurrentTab.Set(this.Tab);

			AppViewModel.Forms.Open(Core.ViewModel.FormType.ChatForm);
		}
	}
}
