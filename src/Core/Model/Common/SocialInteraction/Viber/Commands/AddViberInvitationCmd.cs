using System;

using Json;

using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Gameplay.Login.Commands;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	/// <inheritdoc />
	/// <summary>
	/// Добавление запроса на совместную игру в Вибере.
	/// </summary>
	public class AddViberInvitationCmd : BaseAuthExtCmd<AddViberInvitationCmd.Input, AddViberInvitationCmd.Output>
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		/// <param name="viberId">Идентификатор приглашаемого пользователя в Вибере.</param>
		public AddViberInvitationCmd(string viberId): base("AddViberInvitation", false)
		{
			var input = new Input();
			input.ViberUserIdToInvite = viberId;
			Init(input);
		}

		/// <inheritdoc />
		/// <summary>
		/// Обработчик успешного ответа.
		/// </summary>
		/// <param name="input">Параметры команды.</param>
		/// <param name="output">Параметры ответа.</param>
		protected override void OnOk(Input input, Output output)
		{
			// The indexer may yield null for an id that has no note; the next-invitation time is
			// then dropped, but the quest still completes.
			var note = AppModel.Social.Viber.Notes[input.ViberUserIdToInvite];
			if(note != null)
				note.NextInvitationAvaliable = output.NextInvitationAvaliableTime;
			using(var readUser = AppModel.ReadUser())
			{
				// A Viber invitation counts towards the same quest as a Facebook invitation,
				// through the SendFbInvitation code.
				QuestCompletionByClient.TryComplete(readUser, QuestCompletionByClientCode.SendFbInvitation, 0);
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Обработчик ошибки.
		/// </summary>
		/// <param name="faultDto">Ошибка.</param>
		protected override void OnError(FaultDto faultDto)
		{
			// Only ViberAppBlocked and ViberInvitationToBannedUser get game-command messages;
			// every other code gets the auth error message.
			var source = ErrorSource.Auth;
			if(faultDto.ErrorCode == ErrorCode.ViberAppBlocked || faultDto.ErrorCode == ErrorCode.ViberInvitationToBannedUser)
				source = ErrorSource.GameCommand;
			HandleError(faultDto, source);
		}

		/// <summary>
		/// Обрабатывает ошибку.
		/// </summary>
		/// <param name="faultDto">Ошибка.</param>
		/// <param name="source">Источник ошибки.</param>
		private void HandleError(FaultDto faultDto, ErrorSource source)
		{
			var msg  = new GlobalEventAuthCmdError();
			msg.Tag = Request.Tag;
			msg.FaultDto = faultDto;
			msg.Message = AppModel.Errors.GetMessage(faultDto, source);
			// The event is enqueued rather than dispatched here, and it carries the request tag so
			// that listeners can match it to this command.
			StaticEvent.DispatchEnqueue(msg);
		}
		
		/// <summary>
		/// Параметры команды.
		/// </summary>
		public class Input
		{
			/// <summary>
			/// Идентификатор пользователя в Вибере.
			/// </summary>
			[Json("i")]
			public string ViberUserIdToInvite;
		}

		/// <summary>
		/// Параметры ответа команды.
		/// </summary>
		public class Output
		{
			/// <summary>
			/// Дата доступности отправки приглашения по указанному Viber Id.
			/// </summary>
			[Json("n")]
			public DateTime NextInvitationAvaliableTime;
		}
	}
}
