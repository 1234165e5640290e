using Json;

using Assets.Core.Model.Network.TrackerServer;
using Assets.Core.Dependencies.Helpers;

namespace Assets.Core.Model.Common.SocialInteraction.Viber.Commands
{
	/// <inheritdoc />
	/// <summary>
	/// Проверка установки Вибера.
	/// </summary>
	public class CheckViberCmd : TrackerCmd<CheckViberCmd.Output>
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса.
		/// </summary>
		public CheckViberCmd()
		{
			var request = Init();
			// Init must run before the advertising id is set, because it returns the request
			// object that is sent.
			request.Aid = DeviceManager.RequestGoogleAdvertisingId();
		}

		/// <inheritdoc />
		/// <summary>
		/// Обработчик успешного ответа.
		/// </summary>
		protected override void OnOk()
		{
		}
		
		/// <summary>
		/// Параметры ответа команды.
		/// </summary>
		public class Output
		{
			/// <summary>
			/// Является ли пользователь пользователем Viber.
			/// </summary>
			[Json("v")]
			public bool IsViberUser;

			/// <summary>
			/// Состояние.
			/// </summary>
			[Json("s")]
			public bool State;
		}
	}
}
