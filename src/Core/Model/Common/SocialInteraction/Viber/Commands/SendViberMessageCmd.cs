using Assets.Core.Model.Network.ViberServer;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	/// <summary>
	/// JSON keys start with '#'; keep them exactly as written.
	/// </summary>
	public class ViberMessage
	{
		[JsonAttribute("#txt")]
		public string Text;
		[JsonAttribute("#img")]
		public string Image;
		[JsonAttribute("#caption")]
		public string Caption;
		[JsonAttribute("#action")]
		public string Action;
	}

	public class SendViberMessageCmd : ViberCmd<SendViberMessageCmd.Input, SendViberMessageCmd.Output>
	{
		/// <summary>
		/// reciver must not be null, and its Id becomes the destination. The access token is read
		/// here at construction, so a later token change does not apply to this command.
		/// </summary>
		public SendViberMessageCmd(ViberMessageType type, ViberNote reciver, ViberMessage message, string tag)
		{
			Init("send_message", new Input
			{
				Token = AppModel.Social.Viber.AcessToken,
				Destination = reciver.Id,
				Tag = tag,
				SequenceNumber = 0,
				Type = type,
				Message = message
			});
		}

		protected override void OnOk(Output result)
		{
		}

		/// <summary>
		/// Объект, содержащий параметры, посылаемые в запросе.
		/// </summary>
		public class Input
		{
			/// <summary>
			/// Токен доступа приложения.
			/// </summary>
			[JsonAttribute("token")]
			public string Token;

			/// <summary>
			/// Уникальный идентификатор пользователя-получателя.
			/// </summary>
			[JsonAttribute("dest")]
			public string Destination;

			/// <summary>
			/// Текст, который будет доставлен в метод on_conversation_start/on_message
			/// в поле notification.
			/// </summary>
			[JsonAttribute("tag")]
			public string Tag;

			/// <summary>
			/// Номер последовательности, передаваемый в обратном вызове the on_delivered метода.
			/// Если значение 0-0xffffffff, то в обратном вызове будет установлено соответствующее значение.
			/// В противном случае (отрицательное или больше 0xffffffff), в обратном вызове
			/// будет установлено значение 0 по умолчанию.
			/// </summary>
			[JsonAttribute("seq")]
			public int SequenceNumber;

			/// <summary>
			/// Тип сообщения.
			/// </summary>
			[JsonAttribute("type")]
			public ViberMessageType Type;

			/// <summary>
			/// Тело сообщения.
			/// </summary>
			[JsonAttribute("message")]
			public ViberMessage Message;
		}

		public class Output : ViberDto
		{
			[JsonAttribute("seq")]
			public int SequenceNumber;
		}
	}
}
