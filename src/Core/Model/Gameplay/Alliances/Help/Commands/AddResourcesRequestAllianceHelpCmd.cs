/*
 * Creates a resource help request. Validate masks the requested amounts in place, then rejects an
 * empty result or one above the player's limit. BuildRequest sets the expiry from the duration
 * index and stores the masked amounts.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
	/// <summary>
	/// Команда добавления запроса ресурсов.
	/// </summary>
	public class AddResourcesRequestAllianceHelpCmd : BaseAddRequestAllianceHelpCmd
	{
		#region .ctor

		public AddResourcesRequestAllianceHelpCmd(Resources requested, int durationIndex, bool important, string description)
			: base(BuildInput(requested, durationIndex, important, description))
		{
		}

		#endregion

		#region private methods

		private static Input BuildInput(Resources requested, int durationIndex, bool important, string description)
		{
			return new Input
			{
				TypeId = AllianceHelpRequestTypeId.Resources,
				DurationIndex = durationIndex,
				Important = important,
				Description = description,
				ResourcesRequested = requested,
			};
		}

		/// <summary>
		/// Masking changes input.ResourcesRequested itself, so the later checks and BuildRequest
		/// all see the reduced amounts.
		/// </summary>
		protected override void Validate(UserReadGuard user, Input input)
		{
			base.Validate(user, input);

			// проверка запрашиваемых ресурсов
			input.ResourcesRequested.ScaleByMask(1, Resources.FromTUM(1, 1, 1)); // удаляем все, кроме ТУМов

			// A request whose only non-zero parts were removed by the mask ends up with no
			// capacity and is rejected.
			if (input.ResourcesRequested.Capacity() <= 0) 
				throw new ClientLogicException(ErrorCode.AllianceHelp_ResourcesShouldBePositive, "Can not create resources request");

			// проверка ограничения по ресурсам
			var limit = user.Alliance.Help.GetResourceRequestLimit();
			// The limit comes from GetResourceRequestLimit, and a request above it is refused as a
			// whole rather than trimmed.
			if (input.ResourcesRequested.Greater(limit))
				throw new ClientLogicException(ErrorCode.AllianceHelp_TooMuchResourcesRequested, "Too much resources requested");
		}

		/// <summary>
		/// Stores a clone of the masked amounts, and starts both the confirmed and unconfirmed
		/// totals as new empty Resources.
		/// </summary>
		protected override UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
		{
			var request = base.BuildRequest(user, input);
			// Validate here does not check the duration index, so this lookup relies on whatever
			// checks the base Validate makes.
			var durationHours = HelpRequestType.DurationHours[input.DurationIndex.Value];

			// задать ValidTill
			request.ValidTill = user.Normalization.Time + TimeSpan.FromHours(durationHours);

			// задать ResourcesInfo
			request.ResourcesInfo = new AllianceHelpObjResourcesInfo
			{
				ResourcesRequested = input.ResourcesRequested.Clone(),
				ResourcesUnconfirmed = new Resources(),
				ResourcesConfirmed = new Resources(),
			};

			return request;
		}


		#endregion
	}
}
